#!/usr/bin/env bash
# Builds the solution and runs every test.
set -e
cd "$(dirname "$0")/.."
dotnet test ISQM.sln
