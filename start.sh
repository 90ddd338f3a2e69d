#!/usr/bin/env bash
# Builds and starts MaxBlox on this machine: Xvfb, the SQL Server stand-in, fastcgi-mono-server4 and nginx.
# Stays in the foreground; Ctrl-C stops all it started. The ports are set here (or in the environment).
set -euo pipefail
HTTP_PORT=${HTTP_PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9010}
SQL_PORT=${SQL_PORT:-14330}
DISPLAY_NUM=${DISPLAY_NUM:-99}
TOP=$(cd "$(dirname "$0")" && pwd)
RUN=${RUN_DIR:-$TOP/run}
DB=${DB_FILE:-$RUN/maxblox.db}
mkdir -p "$RUN/tmp"
[ "${SKIP_BUILD:-}" = 1 ] || {
  dotnet build "$TOP/src/MaxBlox.csproj" -nologo -v q
  dotnet build "$TOP/stubs/SqlServer/SqlServer.csproj" -nologo -v q -o "$RUN/sqlserver"
}
ROOT=$TOP/src
if ! grep -q "127.0.0.1,$SQL_PORT;" "$TOP/src/web.config"; then
  # another SQL port: serve a copy of the web root whose connection string names it
  rm -rf "$RUN/www" && cp -r "$TOP/src" "$RUN/www" && ROOT=$RUN/www
  sed -i "s/127\.0\.0\.1,[0-9]*;/127.0.0.1,$SQL_PORT;/" "$ROOT/web.config"
fi
PIDS=()
stop() { for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done; wait 2>/dev/null || true; }
trap stop EXIT
trap 'exit 0' INT TERM
LOCK=/tmp/.X$DISPLAY_NUM-lock
[ -f "$LOCK" ] && ! kill -0 "$(tr -d ' ' <"$LOCK")" 2>/dev/null && rm -f "$LOCK" "/tmp/.X11-unix/X$DISPLAY_NUM"
Xvfb ":$DISPLAY_NUM" -nolisten tcp >"$RUN/xvfb.log" 2>&1 & PIDS+=($!)
"$RUN/sqlserver/SqlServer" "$SQL_PORT" "$DB" "$TOP/src/App_Data/maxblox.sql" >"$RUN/sqlserver.log" 2>&1 & PIDS+=($!)
(cd "$RUN" && DISPLAY=":$DISPLAY_NUM" exec fastcgi-mono-server4 "/applications=/:$ROOT" "/socket=tcp:127.0.0.1:$FCGI_PORT") >"$RUN/mono.log" 2>&1 & PIDS+=($!)
sed -e "s#@RUN@#$RUN#g" -e "s#@ROOT@#$ROOT#g" -e "s#@HTTP_PORT@#$HTTP_PORT#g" -e "s#@FCGI_PORT@#$FCGI_PORT#g" "$TOP/conf/nginx.conf" >"$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" -p "$RUN" >"$RUN/nginx.log" 2>&1 & PIDS+=($!)
echo "MaxBlox: http://127.0.0.1:$HTTP_PORT/TransDocCreate.aspx?pgs_id=transaction_document&mn=m_transdoc"
echo "         http://127.0.0.1:$HTTP_PORT/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?pgs_id=ps_report&mn=45"
wait
