#!/bin/sh
# Builds the program and starts it: mono-fastcgi-server4 on 127.0.0.1:9000 behind nginx on
# http://127.0.0.1:8080/, and the stand-in SMS gateway on 127.0.0.1:8090 (codes land in
# .run/sms-outbox.txt). Stop it with scripts/stop.sh. PORT and FCGI_PORT choose other ports.
set -e
cd "$(dirname "$0")/.."
ROOT="$(pwd)"
RUN="$ROOT/.run"
SRC="$ROOT/src"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
mkdir -p "$RUN" "$SRC/App_Data"
dotnet build src/CommunityBackend.csproj -nologo -v q
sed -e "s|@SRC@|$SRC|g" -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" scripts/nginx.conf > "$RUN/nginx.conf"
python3 stubs/sms-gateway.py "$RUN/sms-outbox.txt" 8090 > "$RUN/sms-gateway.log" 2>&1 &
echo $! > "$RUN/sms-gateway.pid"
mono /usr/lib/mono/4.5/fastcgi-mono-server4.exe /applications=/:"$SRC"/ /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"
i=0
# The first request starts the app, which creates and seeds App_Data/community.db on its first run.
until [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:$PORT/api/StaticData/City)" = 200 ] || [ $i -ge 120 ]; do
    sleep 1; i=$((i+1))
done
echo "Serving http://127.0.0.1:$PORT/ (logs in .run/). Stop with: scripts/stop.sh"
