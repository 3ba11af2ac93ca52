// Page controls: each calls one JSON action. The actions answer Error = true on success and
// Error = false with Message on failure.
function post(url, data, done) {
    var xhr = new XMLHttpRequest(), body = [];
    for (var key in data || {}) body.push(encodeURIComponent(key) + "=" + encodeURIComponent(data[key]));
    xhr.open("POST", url);
    xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    xhr.onload = function () {
        var answer;
        try { answer = JSON.parse(xhr.responseText); } catch (e) { location.href = "/login"; return; }
        if (answer && answer.Error === false) alert(answer.Message || answer.ErrorMessage);
        else if (typeof answer === "string") alert(answer);
        else done(answer);
    };
    xhr.send(body.join("&"));
    return false;
}

// The message encoding that CommonExtensions.Validate undoes.
function encodeMessage(text) {
    return text.replace(/-/g, "__").replace(/ /g, "--").replace(/\?/g, "-qmark").replace(/#/g, "-nsign")
        .replace(/\r?\n/g, "-n").replace(/</g, "-lt").replace(/>/g, "-gt").replace(/&/g, "-amp");
}

function fields(form) {
    var data = {};
    for (var i = 0; i < form.elements.length; i++) if (form.elements[i].name) data[form.elements[i].name] = form.elements[i].value;
    return data;
}

function element(tag, text) {
    var node = document.createElement(tag);
    node.textContent = text;
    return node;
}

function signIn(form, url) {
    return post(url, fields(form), function (answer) { location.href = "/" + answer.Token; });
}

function logout() {
    post("/logout", {}, function () { location.href = "/"; });
}

function saveSettings(form) {
    return post("/SaveAccountSettings", fields(form), function () { alert("Saved."); });
}

function deleteAccount(securityToken) {
    if (confirm("Delete your account, its circles and posts?"))
        post("/DeleteAccountPermanently", { securityToken: securityToken }, function () { location.href = "/"; });
}

var sharedCircles = [], sharedUsers = [];

function addShare(form) {
    post("/ValidatecircleOrUser/" + encodeURIComponent(form.shareWith.value), {}, function (answer) {
        if (!answer.IsCircle && !answer.IsUser) return alert("No circle or user \"" + form.shareWith.value + "\".");
        (answer.IsCircle ? sharedCircles : sharedUsers).push(answer.Token);
        form.querySelector(".shared-list").appendChild(element("span", answer.Name + "; "));
        form.share.value = "Shared";
        form.shareWith.value = "";
    });
}

function postTweet(form) {
    var isPublic = form.share.value === "Public";
    return post("/NewTweet", {
        message: encodeMessage(form.message.value),
        circles: isPublic ? "Public" : sharedCircles.join(","),
        users: isPublic || !sharedUsers.length ? "NoUser" : sharedUsers.join(",") + ","
    }, function (answer) {
        var tweet = document.createElement("div");
        tweet.className = "tweet";
        tweet.innerHTML = "<div class=\"message\">" + answer.Message + "</div>";
        var link = element("a", answer.FullName + " · " + answer.CreationTime);
        link.href = "/" + answer.TweetToken + "/" + answer.Link;
        tweet.appendChild(link);
        document.getElementById("new-tweets").insertBefore(tweet, document.getElementById("new-tweets").firstChild);
        form.message.value = "";
        sharedCircles = [];
        sharedUsers = [];
        form.querySelector(".shared-list").textContent = "";
    });
}

function editTweet(id) {
    var tweet = document.getElementById("tweet-" + id);
    post("/GetForEdit/" + id, {}, function (answer) {
        var box = element("textarea", answer.Message), save = element("button", "Save");
        box.rows = 4;
        box.cols = 70;
        save.onclick = function () {
            post("/SubmitChanges", { id: id, tweetMessage: encodeMessage(box.value) }, function (saved) {
                tweet.querySelector(".message").innerHTML = saved.tweetMessage;
                tweet.removeChild(box);
                tweet.removeChild(save);
            });
        };
        tweet.appendChild(box);
        tweet.appendChild(save);
    });
}

function deleteTweet(id) {
    post("/DeletePost/" + id, {}, function () {
        var tweet = document.getElementById("tweet-" + id);
        tweet.parentNode.removeChild(tweet);
    });
}

function showFollow(userToken, followingOrFollowers) {
    post("/GetFollowingOrFollowers", { userToken: userToken, followingOrFollowers: followingOrFollowers }, function (answer) {
        document.getElementById(followingOrFollowers).textContent = answer.Members;
    });
}

function loadCircles() {
    var list = document.getElementById("your-circles");
    if (!list) return;
    post("/GettingYourCircles", { userToken: list.getAttribute("data-user") }, function (circles) {
        list.textContent = circles.length ? "Your circles: " : "";
        circles.forEach(function (circle) {
            var label = element("label", " " + circle.Name + " "), box = document.createElement("input");
            box.type = "checkbox";
            box.checked = circle.InThisCircle;
            box.onchange = function () {
                post("/InOrOutFromCircle/" + encodeURIComponent(circle.Name) + "/" + list.getAttribute("data-user"), {},
                    function (answer) { box.checked = answer.InCircle; });
            };
            label.insertBefore(box, label.firstChild);
            list.appendChild(label);
        });
    });
}

function createCircle(userToken) {
    var name = document.getElementById("new-circle");
    post("/CreateCircle/" + encodeURIComponent(name.value) + "/" + userToken, {}, function () {
        name.value = "";
        loadCircles();
    });
}

function showMembers(circleToken) {
    var list = document.querySelector("#circle-" + circleToken + " .members");
    post("/GetMembersFromCircle/" + circleToken, {}, function (answer) {
        list.textContent = "";
        var names = answer.Members.split(","), tokens = (answer.Tokens || "").split(",");
        names.forEach(function (name, i) {
            var item = element("li", name + " ");
            if (answer.Tokens) {
                var remove = element("button", "Remove");
                remove.onclick = function () {
                    post("/RemoveUserFromCircle", { circleToken: circleToken, userToken: tokens[i] }, function () { list.removeChild(item); });
                };
                item.appendChild(remove);
            }
            list.appendChild(item);
        });
    });
}

function renameCircle(circleToken) {
    var circle = document.getElementById("circle-" + circleToken);
    var name = circle.querySelector(".rename").value;
    post("/UpdateCircleName/" + circleToken + "/" + encodeURIComponent(name), {}, function () {
        circle.querySelector("b").textContent = name;
    });
}

function deleteCircle(circleToken) {
    post("/DeleteCircle", { circleToken: circleToken }, function () {
        var circle = document.getElementById("circle-" + circleToken);
        circle.parentNode.removeChild(circle);
    });
}

window.onload = loadCircles;
