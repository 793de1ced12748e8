#!/usr/bin/env bash
# Builds and starts the site on 127.0.0.1 with a fresh database, runs the tests, stops the site.
set -uo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
rm -f web/App_Data/tds.db
rm -rf web/UserFiles
scripts/start.sh || { scripts/stop.sh; exit 1; }
export MONO_IOMAP=all
dotnet test tests/Tests.csproj -nologo
status=$?
scripts/stop.sh
exit $status
