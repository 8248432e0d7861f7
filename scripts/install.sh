#!/bin/sh
# Installs what the build, the tests and the host need, where it is missing, and restores NuGet.
set -e
cd "$(dirname "$0")/.."
need=""
command -v mono >/dev/null 2>&1 || need="$need mono-complete"
[ -f /usr/lib/mono/4.5/fastcgi-mono-server4.exe ] || need="$need mono-fastcgi-server4"
command -v nginx >/dev/null 2>&1 || need="$need nginx-light"
[ -e /usr/lib/x86_64-linux-gnu/libsqlite3.so.0 ] || [ -e /usr/lib/aarch64-linux-gnu/libsqlite3.so.0 ] || need="$need libsqlite3-0"
if [ -n "$need" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi
dotnet restore tests/CommunityBackend.Tests.csproj
