#!/usr/bin/env bash
# Installs what News and the IIS listener need (MariaDB, Mono), starts MariaDB, creates the
# news database, its test twin and their user, and loads News' schema. Safe to run again.
set -e
cd "$(dirname "$0")"
need=""
command -v mariadbd >/dev/null || need="mariadb-server"
command -v mono-service >/dev/null || need="$need mono-devel mono-4.0-service"
command -v csharp >/dev/null || need="$need mono-csharp-shell"
[ -e /usr/lib/mono/4.5/I18N.CJK.dll ] || need="$need libmono-i18n-cjk4.0-cil"
if [ -n "$need" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS news CHARACTER SET utf8mb4;
  CREATE DATABASE IF NOT EXISTS news_test CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'news'@'localhost' IDENTIFIED BY 'news';
  GRANT ALL ON news.* TO 'news'@'localhost';
  GRANT ALL ON news_test.* TO 'news'@'localhost';"
mysql news < 001_News/src/schema.sql
