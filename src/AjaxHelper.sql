-- The module's tables: request handlers and who may call them.
CREATE TABLE AjaxHelper_AjaxHandler (
    AjaxHandlerID INT AUTO_INCREMENT PRIMARY KEY,
    AjaxHandlerName NVARCHAR(200) NOT NULL,
    AjaxHandlerUrlPath NVARCHAR(400) NOT NULL,
    AjaxHandlerType NVARCHAR(10) NOT NULL,
    AjaxHandlerDataSource TEXT NOT NULL,
    AjaxHandlerCacheDuration INT NOT NULL DEFAULT 0,
    AjaxHandlerCacheDependencies TEXT NULL
);

CREATE TABLE AjaxHelper_AjaxHandlerRolePermission (
    AjaxHandlerRolePermissionID INT AUTO_INCREMENT PRIMARY KEY,
    AjaxHandlerID INT NOT NULL REFERENCES AjaxHelper_AjaxHandler (AjaxHandlerID),
    AjaxHandlerIsPublic BOOLEAN NOT NULL DEFAULT 0,
    AjaxHandlerAllowedRoles TEXT NULL
);
