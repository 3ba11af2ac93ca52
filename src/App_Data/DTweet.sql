CREATE TABLE [dbo].[Accounts] (
    [Id]          INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [UserName]    NVARCHAR (50)  NOT NULL,
    [FullName]    NVARCHAR (100) NOT NULL,
    [Password]    NVARCHAR (100) NOT NULL,
    [Gravatar]    NVARCHAR (200) NULL,
    [Website]     NVARCHAR (200) NULL,
    [About]       NVARCHAR (MAX) NULL,
    [UniqueToken] NVARCHAR (50)  NOT NULL,
    [LoginToken]  NVARCHAR (50)  NOT NULL
);

CREATE TABLE [dbo].[Circles] (
    [Id]           INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [Name]         NVARCHAR (100) NOT NULL,
    [CreationDate] DATETIME       NOT NULL,
    [UserToken]    NVARCHAR (50)  NOT NULL,
    [Token]        NVARCHAR (50)  NOT NULL,
    [Members]      NVARCHAR (MAX) NULL,
    [MembersCount] INT            NOT NULL DEFAULT 0
);

CREATE TABLE [dbo].[Tweets] (
    [Id]           INT IDENTITY (1, 1) NOT NULL PRIMARY KEY,
    [Message]      NVARCHAR (MAX) NOT NULL,
    [TweetingTime] DATETIME       NOT NULL,
    [EditingTime]  DATETIME       NULL,
    [EditCount]    INT            NOT NULL DEFAULT 0,
    [UserToken]    NVARCHAR (50)  NOT NULL,
    [TweetToken]   NVARCHAR (50)  NOT NULL,
    [SharedTo]     NVARCHAR (MAX) NOT NULL
);
