#!/usr/bin/env bash
# ProjectSum on this machine (Debian): ./run.sh build | start | stop | test [dotnet test args]
#   start: installs what is missing, builds, creates and loads the database when it is absent,
#          and serves the site at http://127.0.0.1:8080/ (nginx -> fastcgi-mono-server4).
#   test:  builds, starts what the tests need, runs tests/ProjectSum.Tests, stops what it started.
set -eu
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/run
PORT=8080
FCGI=127.0.0.1:9000
export MONO_IOMAP=all
mkdir -p "$RUN"

install() {
    local need=""
    for p in mono-devel mono-fastcgi-server4 nginx-light postgresql; do
        dpkg -s $p >/dev/null 2>&1 || need="$need $p"
    done
    if [ -n "$need" ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
    fi
}

build() {
    flock /tmp/projectsum-build.lock dotnet build src/ProjectSum.csproj -nologo -v q -clp:ErrorsOnly
}

database() {
    [ -d /etc/postgresql/15/main ] || pg_createcluster 15 main >/dev/null
    pg_ctlcluster 15 main status >/dev/null 2>&1 || { pg_ctlcluster 15 main start; touch "$RUN/pg-started"; }
    until pg_isready -q -h 127.0.0.1; do sleep 1; done
    # CI starts from the shipped schema every time
    [ "${CI:-}" != true ] || runuser -u postgres -- dropdb --if-exists projectsum
    if ! runuser -u postgres -- psql -tAc "select 1 from pg_database where datname='projectsum'" | grep -q 1; then
        runuser -u postgres -- psql -qc "create role projectsum login password 'projectsum'" 2>/dev/null || true
        runuser -u postgres -- createdb -O projectsum -E UTF8 -T template0 --locale-provider=icu --icu-locale=zh projectsum
        # the compat file makes a cast, which needs the superuser
        runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d projectsum <stubs/SqlServerStandIn/tsql-compat.sql
        PGPASSWORD=projectsum psql -q -h 127.0.0.1 -U projectsum -d projectsum -v ON_ERROR_STOP=1 -f db/schema.sql
    fi
}

serve() {
    mkdir -p src/History src/Document /tmp/projectsum-mail "$RUN/tmp"
    if ! [ -f "$RUN/fcgi.pid" ] || ! kill -0 "$(cat "$RUN/fcgi.pid")" 2>/dev/null; then
        nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:$FCGI \
            >"$RUN/fcgi.log" 2>&1 &
        echo $! >"$RUN/fcgi.pid"
    fi
    cat >"$RUN/nginx.conf" <<EOF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    include /etc/nginx/mime.types;
    access_log off;
    client_max_body_size 50m;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    fastcgi_read_timeout 600;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location = / { return 302 /Start.aspx; }
        location ~* ^/document/(.*)\$ { alias $ROOT/src/Document/\$1; }
        location / {
            fastcgi_pass $FCGI;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
EOF
    if [ -f "$RUN/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null; then
        nginx -c "$RUN/nginx.conf" -s reload
    else
        nginx -c "$RUN/nginx.conf"
    fi
    # the first request compiles the site; wait until it answers
    for i in $(seq 1 120); do
        curl -sf -o /dev/null -m 60 "http://127.0.0.1:$PORT/Login.aspx" && return 0
        sleep 1
    done
    echo "the site did not answer; see $RUN/fcgi.log" >&2
    return 1
}

stop() {
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    [ -f "$RUN/fcgi.pid" ] && kill "$(cat "$RUN/fcgi.pid")" 2>/dev/null || true
    rm -f "$RUN/fcgi.pid" "$RUN/nginx.pid"
    if [ -f "$RUN/pg-started" ]; then pg_ctlcluster 15 main stop || true; rm -f "$RUN/pg-started"; fi
}

case "${1:-start}" in
    build) install; build ;;
    start) install; build; database; serve; echo "ProjectSum: http://127.0.0.1:$PORT/" ;;
    stop) stop ;;
    test)
        shift
        running=""
        [ -f "$RUN/fcgi.pid" ] && kill -0 "$(cat "$RUN/fcgi.pid")" 2>/dev/null && running=1
        [ -f "$RUN/keep" ] && running=1    # a developer's site that stays up
        install; build; database; serve
        rc=0
        flock /tmp/projectsum-build.lock dotnet test tests/ProjectSum.Tests -nologo "$@" || rc=$?
        [ -n "$running" ] || stop
        exit $rc ;;
    *) echo "usage: $0 build|start|stop|test [dotnet test args]" >&2; exit 2 ;;
esac
