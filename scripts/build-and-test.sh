#!/bin/bash
# Builds everything, then runs the tests, which start the site on a fresh copy of the seed database.
set -e
cd "$(dirname "$0")/.."
scripts/build.sh
dotnet test -nologo tests/Novel.Tests "$@"
