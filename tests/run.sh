#!/usr/bin/env bash
# Installs what the build and the tests need (Debian, as root), starts MariaDB with a test user,
# builds the library, its example and its tests, and runs every test under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q mono-complete xvfb xauth mariadb-server unixodbc odbc-mariadb
service mariadb start
mysql -e "CREATE USER IF NOT EXISTS dwtest@localhost IDENTIFIED BY 'dwtest'; GRANT ALL ON *.* TO dwtest@localhost;"
export DOCUWARE_TEST_DB="${DOCUWARE_TEST_DB:-Server=localhost;Uid=dwtest;Pwd=dwtest}"
dotnet build example/DocuwareExample
MONO_IOMAP=all xvfb-run -a dotnet test tests/DocuwareLibrary.Tests
