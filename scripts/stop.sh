#!/bin/sh
# Stops what scripts/start.sh started.
cd "$(dirname "$0")/.."
RUN="$(pwd)/.run"
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null
[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
[ -f "$RUN/sms-gateway.pid" ] && kill "$(cat "$RUN/sms-gateway.pid")" 2>/dev/null
rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN/sms-gateway.pid"
echo stopped
