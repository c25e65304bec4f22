#!/usr/bin/env bash
# Starts the program on this machine: MariaDB (the SQL Server stand-in), the SMTP and licence-server stand-ins,
# then the Site on https://127.0.0.1:5001 in the Local environment. Ctrl+C stops the Site; the stand-ins keep running.
set -e
cd "$(dirname "$0")/.."
dotnet build ISQM.sln
bash scripts/stand-ins.sh
export ASPNETCORE_ENVIRONMENT=Local
export ASPNETCORE_URLS=https://127.0.0.1:5001
export Application__SSL__Cert="$(cat .run/cert/localhost.pfx.b64)"
export ISQM_BLOB_ROOT="${ISQM_BLOB_ROOT:-$(pwd)/.run/blobs}"
cd GALBERIX.ISQM.Site/src
exec dotnet ../bin/Debug/net10.0/GALBERIX.ISQM.Site.dll
