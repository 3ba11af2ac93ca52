#!/bin/bash
# Starts the site on http://127.0.0.1:PORT (default 8080): fastcgi-mono-server4 serving src/ on
# 127.0.0.1:PORT+1, behind nginx. Ctrl-C stops both. Build first: dotnet build src
set -e
PORT=${1:-${PORT:-8080}}
FASTCGI_PORT=$((PORT + 1))
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$(mktemp -d)
sed -e "s|@PORT@|$PORT|g; s|@FASTCGI_PORT@|$FASTCGI_PORT|g; s|@RUN@|$RUN|g" "$ROOT/host/nginx.conf" > "$RUN/nginx.conf"

fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FASTCGI_PORT /printlog=false &
MONO_PID=$!
nginx -c "$RUN/nginx.conf" &
NGINX_PID=$!
trap 'kill $MONO_PID $NGINX_PID 2>/dev/null; wait; rm -rf "$RUN"' INT TERM EXIT
echo "DTweet on http://127.0.0.1:$PORT/"
wait
