#!/usr/bin/env bash
# Builds the solution and runs every test (starting the stand-ins the tests talk to).
set -e
cd "$(dirname "$0")/.."
trap 'dotnet build-server shutdown >/dev/null 2>&1 || true' EXIT
dotnet build ISQM.sln
bash scripts/stand-ins.sh
dotnet test ISQM.sln --no-build
