#!/usr/bin/env bash
# Sets up MariaDB, SQL Server's stand-in: installs it when missing, starts it on 127.0.0.1 when not
# running, creates the five TalvaRo databases and the talvaro login, then loads db/*.sql (or only the
# files named as arguments) into their databases. Runs as root; safe to run again.
set -euo pipefail

DB_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
DBS="TalvaRoConfig TalvaRoData TalvaRoDataShortTerm TalvaRoRealtime TalvaRoAlarms"

say() { echo "db/setup.sh: $*"; }
fail() { echo "db/setup.sh: ERROR: $*" >&2; exit 1; }

# 1. Install MariaDB when missing.
if ! command -v mariadbd >/dev/null 2>&1 && ! command -v mysqld >/dev/null 2>&1 \
   && [ ! -x /usr/sbin/mariadbd ] && [ ! -x /usr/sbin/mysqld ]; then
    say "installing mariadb-server and mariadb-client"
    export DEBIAN_FRONTEND=noninteractive
    log=/var/log/talvaro-mariadb-install.log
    { apt-get update -q && apt-get install -y -q mariadb-server mariadb-client; } </dev/null >"$log" 2>&1 \
        || { tail -20 "$log" >&2; fail "apt-get failed (see $log)"; }
fi
export PATH="$PATH:/usr/sbin"

# 2. Start the server on 127.0.0.1 when it is not running.
if ! mariadb-admin ping >/dev/null 2>&1; then
    say "starting MariaDB on 127.0.0.1"
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    if [ ! -d /var/lib/mysql/mysql ]; then
        mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null || fail "mariadb-install-db failed"
    fi
    nohup setsid mysqld_safe --bind-address=127.0.0.1 </dev/null >/var/log/talvaro-mariadb.log 2>&1 &
    for _ in $(seq 1 60); do
        mariadb-admin ping >/dev/null 2>&1 && break
        sleep 1
    done
    mariadb-admin ping >/dev/null 2>&1 || fail "MariaDB did not answer within 60 s (see /var/log/talvaro-mariadb.log)"
fi
say "MariaDB is running ($(mariadb -N -e 'SELECT VERSION()'))"

# 3. Databases and the login the settings name. MySqlConnector reads procedure parameters from
#    information_schema (older servers: mysql.proc), so the login may also read mysql.proc.
sql=""
for db in $DBS; do
    sql+="CREATE DATABASE IF NOT EXISTS \`$db\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;"
done
for host in 127.0.0.1 localhost; do
    sql+="CREATE USER IF NOT EXISTS 'talvaro'@'$host' IDENTIFIED BY 'talvaro';"
    sql+="ALTER USER 'talvaro'@'$host' IDENTIFIED BY 'talvaro';"
    for db in $DBS; do
        sql+="GRANT ALL PRIVILEGES ON \`$db\`.* TO 'talvaro'@'$host';"
    done
    sql+="GRANT SELECT ON mysql.proc TO 'talvaro'@'$host';"
done
mariadb -e "$sql" || fail "creating the databases and the talvaro login failed"
say "databases and login talvaro ready"

# 4. Load the SQL files: the ones named, or every db/*.sql.
if [ $# -gt 0 ]; then files=("$@"); else files=("$DB_DIR"/*.sql); fi
for f in "${files[@]}"; do
    [ -f "$f" ] || fail "no such file: $f"
    case "$(basename "$f")" in
        config.sql)        db=TalvaRoConfig ;;
        data.sql)          db=TalvaRoData ;;
        datashortterm.sql) db=TalvaRoDataShortTerm ;;
        realtime.sql)      db=TalvaRoRealtime ;;
        alarms.sql)        db=TalvaRoAlarms ;;
        *) fail "no database for $f" ;;
    esac
    mariadb --default-character-set=utf8mb4 "$db" <"$f" || fail "loading $f into $db failed"
    say "loaded $(basename "$f") into $db"
done
say "done"
