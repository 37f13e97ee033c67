#!/usr/bin/env bash
# Builds the site if needed and serves Default.aspx on 127.0.0.1:${PORT:-8080} with nginx in front of
# fastcgi-mono-server4 (on PORT + 1). Runs until stopped; stopping it stops both servers.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
site=$here/src
port=${PORT:-8080}
[ -f "$site/bin/SecugenActivexOnWeb.dll" ] || dotnet build "$site/SecugenActivexOnWeb.csproj"
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index Default.aspx;
        location / {
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:$((port + 1));
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
# The page's native stand-in (SgTextBaseEnDe) is found only through LD_LIBRARY_PATH.
LD_LIBRARY_PATH=$site/bin fastcgi-mono-server4 /applications=/:$site/ /socket=tcp:127.0.0.1:$((port + 1)) &
fastcgi=$!
nginx -c "$run/nginx.conf" &
nginx=$!
trap 'kill $fastcgi $nginx 2>/dev/null; rm -rf "$run"' EXIT
trap exit INT TERM
wait $nginx
