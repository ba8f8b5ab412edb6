-- The OAuth sign-in state that OAuthDbStatusProvider keeps per browser, under the key of the
-- context's cookie in the IPAddress column ("oauth.statuspersist" type Database).
CREATE TABLE OAuthSessionStates (
    IPAddress NVARCHAR(50) NOT NULL,
    Version NVARCHAR(10) NOT NULL,
    ConfigurationName NVARCHAR(100) NOT NULL,
    AccessToken NVARCHAR(1000) NULL
);
