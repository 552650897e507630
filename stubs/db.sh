#!/usr/bin/env bash
# Stand-in for the CMS host's database: starts MariaDB when it is not running, recreates the
# database cms and its user, and loads the CMS tables, the module's tables and the example data.
set -e
cd "$(dirname "$0")/.."
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mariadbd-safe >/dev/null 2>&1 &)
    for i in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
# Like the CMS's own database, a backslash in a string literal is a plain character.
mariadb -e "SET GLOBAL sql_mode = CONCAT(@@GLOBAL.sql_mode, ',NO_BACKSLASH_ESCAPES');
    DROP DATABASE IF EXISTS cms; CREATE DATABASE cms CHARACTER SET utf8mb4;
    CREATE OR REPLACE USER 'cms'@'localhost' IDENTIFIED BY 'cms'; CREATE OR REPLACE USER 'cms'@'127.0.0.1' IDENTIFIED BY 'cms';
    GRANT ALL ON cms.* TO 'cms'@'localhost'; GRANT ALL ON cms.* TO 'cms'@'127.0.0.1';"
cat stubs/CMS.sql src/AjaxHelper.sql host/seed.sql | mariadb cms
