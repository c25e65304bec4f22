#!/usr/bin/env bash
# Starts the stand-ins the program talks to (after a build): MariaDB, the SMTP server and the licence server.
set -e
cd "$(dirname "$0")/.."
REPO="$(pwd)"
bash scripts/cert.sh
bash stubs/mariadb.sh
mkdir -p .run/log
pgrep -f Stubs.Smtp.dll >/dev/null || (setsid dotnet stubs/Smtp/bin/Debug/net10.0/Stubs.Smtp.dll 2525 "$REPO/.run/cert/localhost.pfx" isqm-local "$REPO/.run/mail" </dev/null >.run/log/smtp.log 2>&1 &)
pgrep -f Stubs.LicenseServer.dll >/dev/null || (setsid dotnet stubs/LicenseServer/bin/Debug/net10.0/Stubs.LicenseServer.dll 5099 </dev/null >.run/log/license.log 2>&1 &)
true
