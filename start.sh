#!/usr/bin/env bash
# Starts the programs on 127.0.0.1: the stand-in services, then the sites (nginx in front of
# fastcgi-mono-server4). `bash start.sh stop` stops them. Logs and pid files go to $LANSAREN_RUN.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run=${LANSAREN_RUN:-/tmp/lansaren-run}
export MONO_IOMAP=all

stop() {
  for pidfile in "$run"/*.pid; do
    [ -f "$pidfile" ] || continue
    kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
  done
}

wait_port() {
  for _ in $(seq 1 120); do
    (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.5
  done
  echo "nothing answers on port $1; see $run" >&2
  return 1
}

stop
[ "${1:-}" = stop ] && exit 0
mkdir -p "$run"
[ -f stubs/WorldModelerServices/bin/Debug/net48/WorldModelerServicesStandIn.exe ] || dotnet build Lansaren.sln

nohup mono stubs/WorldModelerServices/bin/Debug/net48/WorldModelerServicesStandIn.exe > "$run/services.log" 2>&1 &
echo $! > "$run/services.pid"
wait_port 8092

# One fastcgi-mono-server4 a site, nginx in front of both.
site() { # name nginx-port fastcgi-port folder index
  nohup fastcgi-mono-server4 --applications="/:$root/$4/src/" --socket="tcp:127.0.0.1:$3" \
    --logfile="$run/$1-fastcgi.log" --loglevels=Standard > "$run/$1.log" 2>&1 &
  echo $! > "$run/$1.pid"
  cat <<CONF
  server {
    listen 127.0.0.1:$2;
    root $root/$4/src;
    location / { index $5; }
    location ~ \.(aspx|ashx|axd|asmx|svc)\$ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$3;
    }
  }
CONF
}
{
  echo "pid $run/nginx.pid; error_log $run/nginx-error.log; events {}"
  echo "http { access_log $run/nginx-access.log; include /etc/nginx/mime.types;"
  echo "  client_body_temp_path $run/tmp; fastcgi_temp_path $run/tmp; proxy_temp_path $run/tmp;"
  site wm 8080 9002 Lansaren.WorldModeler.Web IDE.aspx
  site ixrino 8081 9003 IXRINO.WebServices.Server.Sample Default.aspx
  echo "}"
} > "$run/nginx.conf"
mkdir -p "$run/tmp"
nginx -c "$run/nginx.conf" -p "$run"
for port in 8080 8081 9002 9003; do wait_port $port; done
echo "WorldModeler site: http://127.0.0.1:8080/  IXRINO sample site: http://127.0.0.1:8081/  services: SOAP :8091, REST :8092"
