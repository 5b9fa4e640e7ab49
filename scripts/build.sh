#!/bin/bash
# Builds the SQL Server stand-in and the site (src/Novel.csproj with the stand-ins it references) into site/bin.
set -e
cd "$(dirname "$0")/.."
exec 9>/tmp/novel-build.lock
flock 9
dotnet build -nologo -v q -c Release stubs/SqlServerStandIn
dotnet build -nologo -v q src/Novel.csproj
