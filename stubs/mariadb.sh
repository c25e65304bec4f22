#!/usr/bin/env bash
# Stand-in for SQL Server: starts a MariaDB server on 127.0.0.1:1433 for stubs/SqlServer (see README).
# Installs Debian's mariadb-server if missing, keeps its data under .run/mariadb (or $ISQM_MARIADB_DIR),
# and creates the user the settings name. Running it again is harmless.
set -e
REPO="$(cd "$(dirname "$0")/.." && pwd)"
DIR="${ISQM_MARIADB_DIR:-$REPO/.run/mariadb}"
PORT=1433
DB_USER=isqm
DB_PASSWORD=isqm-local-1

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q mariadb-server >/dev/null
fi
PATH="$PATH:/usr/sbin"

if mariadb -h127.0.0.1 -P$PORT -u$DB_USER -p$DB_PASSWORD -e "SELECT 1" >/dev/null 2>&1; then
  exit 0
fi

mkdir -p "$DIR"
cat > "$DIR/my.cnf" <<EOF
[mariadbd]
datadir=$DIR/data
socket=$DIR/mariadb.sock
pid-file=$DIR/mariadb.pid
log-error=$DIR/error.log
bind-address=127.0.0.1
port=$PORT
lower_case_table_names=1
transaction-isolation=READ-COMMITTED
character-set-server=utf8mb4
collation-server=utf8mb4_general_ci
skip-name-resolve
EOF

if [ ! -d "$DIR/data/mysql" ]; then
  mariadb-install-db --defaults-file="$DIR/my.cnf" --user="$(id -un)" --skip-test-db >"$DIR/install.log" 2>&1
fi

if ! mariadb-admin --socket="$DIR/mariadb.sock" ping >/dev/null 2>&1; then
  setsid mariadbd --defaults-file="$DIR/my.cnf" --user="$(id -un)" </dev/null >/dev/null 2>&1 &
  for i in $(seq 60); do
    mariadb-admin --socket="$DIR/mariadb.sock" ping >/dev/null 2>&1 && break
    sleep 1
  done
fi

mariadb --socket="$DIR/mariadb.sock" -uroot <<EOF
CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
ALTER USER '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'%' WITH GRANT OPTION;
FLUSH PRIVILEGES;
EOF
