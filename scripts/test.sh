#!/usr/bin/env bash
# Builds the solution and runs every test (starting the stand-ins the tests talk to).
set -e
cd "$(dirname "$0")/.."
dotnet build ISQM.sln
bash scripts/stand-ins.sh
dotnet test ISQM.sln --no-build
