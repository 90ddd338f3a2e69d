#!/usr/bin/env bash
# Builds MaxBlox, starts it on its own loopback ports with a fresh database, runs every test, stops what it started.
set -uo pipefail
TOP=$(cd "$(dirname "$0")" && pwd)
export HTTP_PORT=${HTTP_PORT:-18080} FCGI_PORT=${FCGI_PORT:-19010} SQL_PORT=${SQL_PORT:-14331} DISPLAY_NUM=${DISPLAY_NUM:-98}
export RUN_DIR=$TOP/run/test DB_FILE=$TOP/run/test/maxblox.db
rm -rf "$RUN_DIR" && mkdir -p "$RUN_DIR"
dotnet build "$TOP/tests/MaxBlox.Tests/MaxBlox.Tests.csproj" -nologo -v q || exit 1
"$TOP/start.sh" >"$RUN_DIR/start.log" 2>&1 &
START=$!
trap 'kill $START 2>/dev/null; wait $START 2>/dev/null' EXIT
for i in $(seq 1 120); do
  curl -s -o /dev/null "http://127.0.0.1:$HTTP_PORT/Login.aspx" && break
  kill -0 $START 2>/dev/null || { cat "$RUN_DIR/start.log"; exit 1; }
  sleep 1
done
MAXBLOX_URL=http://127.0.0.1:$HTTP_PORT MAXBLOX_DB=$DB_FILE dotnet test "$TOP/tests/MaxBlox.Tests/MaxBlox.Tests.csproj" --no-build --logger "console;verbosity=normal"
