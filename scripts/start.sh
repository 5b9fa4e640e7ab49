#!/bin/bash
# Starts the site on 127.0.0.1: the SQL Server stand-in, fastcgi-mono-server4 and nginx; prints the address and
# runs until it is stopped (Ctrl-C). Build first (scripts/build.sh).
# Settings (environment): NOVEL_HTTP_PORT (8080), NOVEL_FCGI_PORT (9000), NOVEL_SQL_PORT (14330),
# NOVEL_SITE_DIR (site/), NOVEL_DB (data/novel.db; made from db/schema.sql and db/seed.sql when missing).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
HTTP_PORT=${NOVEL_HTTP_PORT:-8080}
FCGI_PORT=${NOVEL_FCGI_PORT:-9000}
export NOVEL_SQL_PORT=${NOVEL_SQL_PORT:-14330}
SITE="$(cd "${NOVEL_SITE_DIR:-$ROOT/site}" && pwd)"
DB=${NOVEL_DB:-$ROOT/data/novel.db}
RUN=$(mktemp -d /tmp/novel-run.XXXXXX)
mkdir -p "$(dirname "$DB")" "$RUN/tmp"
# nginx workers (user nobody when started as root) keep large request bodies here
chmod 755 "$RUN" && chmod 1777 "$RUN/tmp"
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$RUN"' EXIT
trap 'exit 0' INT TERM

dotnet "$ROOT/stubs/SqlServerStandIn/bin/Release/net10.0/SqlServerStandIn.dll" "$NOVEL_SQL_PORT" "$DB" \
    "$ROOT/db/schema.sql" "$ROOT/db/seed.sql" > "$RUN/sql.log" 2>&1 &
until grep -qs listening "$RUN/sql.log"; do
    sleep 0.2; kill -0 $! 2>/dev/null || { cat "$RUN/sql.log"; exit 1; }
done

MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=false > "$RUN/fcgi.log" 2>&1 &

cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/tmp;
    fastcgi_temp_path $RUN/tmp;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        root $SITE;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF
nginx -c "$RUN/nginx.conf" -e "$RUN/nginx-error.log" &
echo "novel site: http://127.0.0.1:$HTTP_PORT/novel/"
wait
