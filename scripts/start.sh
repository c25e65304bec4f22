#!/usr/bin/env bash
# Starts the program on this machine: MariaDB (the SQL Server stand-in), the SMTP and licence-server stand-ins,
# then the Site on https://127.0.0.1:5001 in the Local environment. Ctrl+C stops the Site; the stand-ins keep running.
set -e
cd "$(dirname "$0")/.."
REPO="$(pwd)"
bash scripts/cert.sh
bash stubs/mariadb.sh
dotnet build ISQM.sln
mkdir -p .run/log
pgrep -f Stubs.Smtp.dll >/dev/null || setsid dotnet stubs/Smtp/bin/Debug/net10.0/Stubs.Smtp.dll 2525 "$REPO/.run/cert/localhost.pfx" isqm-local "$REPO/.run/mail" </dev/null >.run/log/smtp.log 2>&1 &
pgrep -f Stubs.LicenseServer.dll >/dev/null || setsid dotnet stubs/LicenseServer/bin/Debug/net10.0/Stubs.LicenseServer.dll 5099 </dev/null >.run/log/license.log 2>&1 &
export ASPNETCORE_ENVIRONMENT=Local
export ASPNETCORE_URLS=https://127.0.0.1:5001
export Application__SSL__Cert="$(cat .run/cert/localhost.pfx.b64)"
export ISQM_BLOB_ROOT="${ISQM_BLOB_ROOT:-$REPO/.run/blobs}"
cd 005_GALBERIXISQMSite/src
exec dotnet ../bin/Debug/net10.0/GALBERIX.ISQM.Site.dll
