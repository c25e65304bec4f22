#!/usr/bin/env bash
# Builds the solution and runs every test.
set -e
cd "$(dirname "$0")/.."
bash stubs/mariadb.sh
dotnet test ISQM.sln
