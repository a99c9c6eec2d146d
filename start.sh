#!/usr/bin/env bash
# Builds the site if needed and serves it with fastcgi-mono-server4 behind nginx on 127.0.0.1.
#   PORT (default 8080)            the address to open
#   FASTCGI_PORT (default PORT+1000)
#   BILLING_DATABASE               the SQLite file (default App_Data/billing.db; made when missing)
set -eu
root=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
fport=${FASTCGI_PORT:-$((port + 1000))}
run=${RUN_DIR:-${TMPDIR:-/tmp}/billing-$port}
mkdir -p "$run"

dll="$root/bin/Welririx.Billing.dll"
if [ ! -f "$dll" ] || [ -n "$(find "$root/src" "$root/stubs" "$root/Billing.csproj" -newer "$dll" -name '*.cs' -print -quit 2>/dev/null)" ]; then
  dotnet build "$root/Billing.csproj" -nologo -v q >&2
fi

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi; proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi; scgi_temp_path $run/scgi;
  include /etc/nginx/mime.types;
  server {
    listen 127.0.0.1:$port;
    root $root;
    location = / { return 302 /stubs/StartPage.aspx; }
    location ~* \.(css|js|png)\$ { }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$fport;
    }
  }
}
CONF

fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fport > "$run/fastcgi.log" 2>&1 &
fpid=$!
nginx -c "$run/nginx.conf" &
npid=$!
trap 'kill $fpid $npid 2>/dev/null; wait 2>/dev/null' EXIT INT TERM
echo "Serving on http://127.0.0.1:$port/stubs/StartPage.aspx"
wait
