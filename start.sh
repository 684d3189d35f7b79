#!/usr/bin/env bash
# Starts the web back end on 127.0.0.1:PORT (first argument, else $PORT, else 8080): builds it
# when a source is newer than the build, then serves src/ with mono-fastcgi-server4 behind
# nginx. Runs until stopped (Ctrl+C or SIGTERM). The database and the mail pickup folder are
# under src/App_Data; nginx's config, pid and logs go to run/PORT.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-${PORT:-8080}}
fcgi_port=$((port + 1000))
web="$here/src"
run="$here/run/$port"
dll="$web/bin/TrackIt.Application.Web.TrackItWeb.dll"

if [ ! -f "$dll" ] || [ -n "$(find "$web" "$here/stubs" -newer "$dll" \( -name '*.cs' -o -name '*.csproj' \) -not -path '*/obj/*' -print -quit)" ]; then
  dotnet build "$web/TrackItWeb.csproj" -nologo -v quiet
fi

mkdir -p "$run" "$web/App_Data/Mail"
cat > "$web/App_Data/smtp.config" <<SMTP
<smtp deliveryMethod="SpecifiedPickupDirectory" from="helpdesk@localhost">
  <specifiedPickupDirectory pickupDirectoryLocation="$web/App_Data/Mail" />
</smtp>
SMTP
cat > "$run/nginx.conf" <<NGINX
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 256; }
http {
  access_log $run/access.log;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$port;
    server_name localhost;
    root $web;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fcgi_port;
    }
  }
}
NGINX

cleanup() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -n "${mono_pid:-}" ] && kill "$mono_pid" 2>/dev/null || true
}
trap cleanup EXIT
trap 'exit 0' INT TERM

fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fcgi_port >"$run/mono.log" 2>&1 &
mono_pid=$!
nginx -c "$run/nginx.conf" -p "$run"
echo "Serving $web on http://127.0.0.1:$port/"
wait "$mono_pid"
