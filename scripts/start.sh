#!/usr/bin/env bash
# Builds and starts the site: fastcgi-mono-server4 serving web/ behind nginx on 127.0.0.1, and the stand-in
# servers of stubs/. Prints the site's address. Stop it with scripts/stop.sh.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
port=${PORT:-8080}
fcgi_port=${FCGI_PORT:-9000}
csi_port=${CSI_PORT:-8091}
traces_port=${TRACES_PORT:-8092}
mkdir -p "$run"
"$root/scripts/stop.sh" >/dev/null 2>&1 || true

# Build the site and the stand-in servers.
for project in Site.csproj stubs/CsiStandIn/CsiStandIn.csproj stubs/TracesStandIn/TracesStandIn.csproj stubs/QueueService/QueueService.csproj; do
    dotnet build "$root/$project" -nologo -v q >"$run/build.log" 2>&1 || { cat "$run/build.log"; exit 1; }
done

# The stand-in servers of stubs/.
nohup mono "$root/stubs/CsiStandIn/bin/CsiStandIn.exe" "http://127.0.0.1:$csi_port/" "$root/stubs/CsiStandIn/challans.txt" \
    >"$run/csi.log" 2>&1 &
echo $! >"$run/csi.pid"
nohup mono "$root/stubs/TracesStandIn/bin/TracesStandIn.exe" $traces_port "$root/stubs/TracesStandIn/data" >"$run/traces.log" 2>&1 &
echo $! >"$run/traces.pid"
mkdir -p "$root/web/UserFiles"
# The correction queue service serves the queues <MSMQCorrName>51 and 52 under web/App_Data/Queues
# (MessageQueueFolder); the page sends to them when web.config has MSMQCorrName.
nohup mono "$root/stubs/QueueService/bin/QueueService.exe" "$root/web/App_Data/Queues" "${MSMQ_CORR_NAME:-TDSCorrection}" 2 \
    >"$run/queue.log" 2>&1 &
echo $! >"$run/queue.pid"

export MONO_IOMAP=all
cd "$root/web"
nohup fastcgi-mono-server4 /applications=/:"$root/web" /socket=tcp:127.0.0.1:$fcgi_port \
    /loglevels=Error /printlog=true >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"

cat >"$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $run/nginx-access.log;
    client_max_body_size 600m;
    client_body_temp_path $run/client_body;
    fastcgi_temp_path $run/fastcgi_temp;
    proxy_temp_path $run/proxy_temp;
    uwsgi_temp_path $run/uwsgi_temp;
    scgi_temp_path $run/scgi_temp;
    fastcgi_read_timeout 600s;
    server {
        listen 127.0.0.1:$port;
        root $root/web;
        location ~* ^/app_data/ { deny all; }
        location / {
            index Default.aspx;
            fastcgi_pass 127.0.0.1:$fcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
nginx -c "$run/nginx.conf"

# Wait until the application answers.
for i in $(seq 1 60); do
    if curl -sf -o /dev/null "http://127.0.0.1:$port/App_Themes/Standard/Standard.css"; then
        break
    fi
    sleep 1
done
echo "http://127.0.0.1:$port/Correction/Status.aspx?FormType=Form26&QuarterSelected=Quarter2"
