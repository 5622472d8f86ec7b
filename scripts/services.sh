#!/usr/bin/env bash
# Brings up what the Identity API needs on this machine: MariaDB (installed with apt-get and started
# when absent) with the Identity and configuration databases and their user, and the stand-ins of
# stubs/ (SMTP sink on 127.0.0.1:2525, WES service on 127.0.0.1:5090).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
logs="$root/.logs"
mkdir -p "$logs"

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends mariadb-server mariadb-client >/dev/null
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (mysqld_safe >"$logs/mariadb.log" 2>&1 &)
    for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS Identity;
CREATE DATABASE IF NOT EXISTS WESConfiguration;
CREATE USER IF NOT EXISTS 'identity'@'127.0.0.1' IDENTIFIED BY 'identity';
CREATE USER IF NOT EXISTS 'identity'@'localhost' IDENTIFIED BY 'identity';
GRANT ALL PRIVILEGES ON *.* TO 'identity'@'127.0.0.1';
GRANT ALL PRIVILEGES ON *.* TO 'identity'@'localhost';
SQL
mariadb WESConfiguration < "$root/stubs/configuration-db.sql"

start_stub() {
    local port=$1; shift
    if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        nohup python3 "$@" >"$logs/$(basename "$1").log" 2>&1 &
        for _ in $(seq 20); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.5; done
    fi
}
start_stub 2525 "$root/stubs/smtp_sink.py" 2525 "$root/stubs/mail"
start_stub 5090 "$root/stubs/wes_service.py" 5090
