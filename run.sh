#!/usr/bin/env bash
# ./run.sh install|build|start|stop|test
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
VAR=$ROOT/var
PG_CONN="Host=127.0.0.1;Port=5432;Database=paymentgateway;Username=pg;Password=pg"
PAGE=http://127.0.0.1:8080/PaymentGateway/processsenddata.aspx

cmd_install() {
  local missing=0 p
  for p in mono-fastcgi-server4 nginx postgresql curl; do
    dpkg -s "$p" >/dev/null 2>&1 || missing=1
  done
  command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null && command -v psql >/dev/null || missing=1
  if [ "$missing" = 1 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-fastcgi-server4 nginx postgresql curl
  fi
}

cmd_build() {
  dotnet build src/PaymentGateway.csproj -c Release
  dotnet build stubs/Services/Services.csproj -c Release
}

# wait_http URL SECONDS: until the URL answers with any HTTP status but nginx's 502/504
wait_http() {
  local end=$((SECONDS + $2)) code
  while [ "$SECONDS" -lt "$end" ]; do
    code=$(curl -s -o /dev/null -w '%{http_code}' -m "$2" "$1" || true)
    case "$code" in 000|502|504) sleep 1 ;; *) return 0 ;; esac
  done
  echo "no answer from $1 after $2 s" >&2
  return 1
}

# bg NAME CMD...: run CMD in its own session, output to var/log/NAME.log, pid in var/NAME.pid
bg() {
  local name=$1; shift
  setsid "$@" >"$VAR/log/$name.log" 2>&1 </dev/null &
  echo $! >"$VAR/$name.pid"
}

start_db() {
  local ver
  ver=$(pg_lsclusters -h | awk '$2 == "main" {print $1; exit}')
  pg_ctlcluster "$ver" main status >/dev/null || pg_ctlcluster "$ver" main start
  su postgres -c "psql -qtA" <<'SQL'
SELECT 'CREATE ROLE pg LOGIN PASSWORD ''pg''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'pg') \gexec
SELECT 'CREATE DATABASE paymentgateway OWNER pg' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'paymentgateway') \gexec
SQL
  local f
  for f in db/schema.sql db/seed.sql; do
    PGPASSWORD=pg PGOPTIONS='-c client_min_messages=warning' psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U pg -d paymentgateway -f "$f"
  done
}

nginx_conf() {
  cat >"$VAR/nginx.conf" <<EOF
user root;
worker_processes 1;
daemon off;
pid $VAR/nginx.pid.master;
error_log $VAR/log/nginx-error.log;
events { worker_connections 256; }
http {
  include /etc/nginx/mime.types;
  access_log $VAR/log/nginx-access.log;
  client_body_temp_path $VAR/nginx/body;
  proxy_temp_path $VAR/nginx/proxy;
  fastcgi_temp_path $VAR/nginx/fastcgi;
  uwsgi_temp_path $VAR/nginx/uwsgi;
  scgi_temp_path $VAR/nginx/scgi;
  server {
    listen 127.0.0.1:8080;
    root $ROOT/src;
    index default.aspx index.htm;
    location ~ /(bin|obj)/ { return 404; }
    location / {
      fastcgi_pass 127.0.0.1:9000;
      # the Debian fastcgi_params file, less its HTTP_HOST (Host then passes as sent, with the port)
      fastcgi_param QUERY_STRING \$query_string;
      fastcgi_param REQUEST_METHOD \$request_method;
      fastcgi_param CONTENT_TYPE \$content_type;
      fastcgi_param CONTENT_LENGTH \$content_length;
      fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_param REQUEST_URI \$request_uri;
      fastcgi_param DOCUMENT_URI \$document_uri;
      fastcgi_param DOCUMENT_ROOT \$document_root;
      fastcgi_param SERVER_PROTOCOL \$server_protocol;
      fastcgi_param REQUEST_SCHEME \$scheme;
      fastcgi_param GATEWAY_INTERFACE CGI/1.1;
      fastcgi_param SERVER_SOFTWARE nginx;
      fastcgi_param REMOTE_ADDR \$remote_addr;
      fastcgi_param REMOTE_PORT \$remote_port;
      fastcgi_param SERVER_ADDR \$server_addr;
      fastcgi_param SERVER_PORT \$server_port;
      fastcgi_param SERVER_NAME \$server_name;
      fastcgi_read_timeout 300s;
    }
  }
}
EOF
}

cmd_start() {
  cmd_install
  cmd_build
  cmd_stop
  local port
  for port in 5080 9000 8080; do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
      echo "port $port is already in use" >&2; exit 1
    fi
  done
  mkdir -p "$VAR/log" "$VAR/rmsqueue" "$VAR/nginx" "$VAR/home"
  chmod 777 "$VAR/log" "$VAR/rmsqueue"
  start_db

  PG_CONN="$PG_CONN" RMS_QUEUE_PATH="$VAR/rmsqueue" ASPNETCORE_URLS=http://127.0.0.1:5080 \
    bg services dotnet run --no-build --no-launch-profile --project stubs/Services -c Release
  wait_http http://127.0.0.1:5080/ 60

  HOME="$VAR/home" MONO_SHARED_DIR="$VAR/home" \
    bg fastcgi fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 \
      /logfile="$VAR/log/fastcgi-mono.log" /loglevels=Standard
  nginx_conf
  bg nginx nginx -e "$VAR/log/nginx-error.log" -c "$VAR/nginx.conf"
  wait_http "$PAGE" 120
  echo "$PAGE"
}

cmd_stop() {
  local name pid
  for name in nginx fastcgi services; do
    [ -f "$VAR/$name.pid" ] || continue
    pid=$(cat "$VAR/$name.pid")
    kill -TERM -- "-$pid" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 -- "-$pid" 2>/dev/null || break; sleep 0.2; done
    kill -KILL -- "-$pid" 2>/dev/null || true
    rm -f "$VAR/$name.pid"
  done
}

cmd_test() {
  trap cmd_stop EXIT
  cmd_start
  local rc=0
  dotnet test tests/PaymentGateway.Tests.csproj || rc=$?
  exit "$rc"
}

case "${1:-}" in
  install|build|start|stop|test) "cmd_$1" ;;
  *) echo "usage: $0 install|build|start|stop|test" >&2; exit 2 ;;
esac
