#!/usr/bin/env bash
# Installs MariaDB when missing, starts it when it isn't running, and creates the database,
# the user and the tables that WhaitForConnect's connection string names. Runs as root, again too.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
	mkdir -p /run/mysqld
	chown mysql:mysql /run/mysqld
	setsid mariadbd-safe </dev/null >/dev/null 2>&1 &
	for _ in $(seq 300); do
		mariadb-admin ping --silent >/dev/null 2>&1 && break
		sleep 1
	done
fi
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS quiz_tests;
CREATE USER IF NOT EXISTS 'quiz_tests'@'%' IDENTIFIED BY 'YOUR_PASSWORD';
CREATE USER IF NOT EXISTS 'quiz_tests'@'localhost' IDENTIFIED BY 'YOUR_PASSWORD';
GRANT ALL PRIVILEGES ON quiz_tests.* TO 'quiz_tests'@'%';
GRANT ALL PRIVILEGES ON quiz_tests.* TO 'quiz_tests'@'localhost';
SQL
mariadb quiz_tests < schema.sql
