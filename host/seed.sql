-- Example data: a site served at 127.0.0.1, a global administrator and a plain user, global and
-- site roles, and request handlers of both types.
INSERT INTO CMS_Site (SiteID, SiteName, SiteDisplayName, SiteDomainName) VALUES
    (1, N'Local', N'Local site', N'127.0.0.1'),
    (2, N'Other', N'Other site', N'other.example');

INSERT INTO CMS_User (UserID, UserName, UserPrivilegeLevel) VALUES
    (1, N'administrator', 1),
    (2, N'editor', 0);

INSERT INTO CMS_Role (RoleID, RoleName, RoleDisplayName, SiteID, RoleGroupID) VALUES
    (1, N'Everyone', N'Everyone', NULL, NULL),
    (2, N'Editors', N'Editors', 1, NULL),
    (3, N'Readers', N'Readers', 1, NULL),
    (4, N'GroupMembers', N'Group members', 1, 1),
    (5, N'OtherEditors', N'Other editors', 2, NULL);

INSERT INTO CMS_UserRole (UserID, RoleID) VALUES (2, 1), (2, 2);

INSERT INTO AjaxHelper_AjaxHandler (AjaxHandlerName, AjaxHandlerUrlPath, AjaxHandlerType, AjaxHandlerDataSource, AjaxHandlerCacheDuration, AjaxHandlerCacheDependencies) VALUES
    (N'User count', N'api/users/count', N'SQL', N'SELECT COUNT(*) FROM CMS_User', 0, NULL),
    (N'User by name', N'api/users/{name}', N'SQL', N'SELECT UserID, UserName FROM CMS_User WHERE UserName = N''##name##''', 10, N'cms.user|all'),
    (N'Roles', N'api/roles', N'Macro', N'{% GlobalObjects.Roles |(user)administrator|(hash)unsigned %}', 0, NULL),
    (N'Current user', N'api/me', N'Macro', N'{% CurrentUser |(user)administrator %}', 0, NULL);
