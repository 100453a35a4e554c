#!/usr/bin/env bash
# The WhatsApp service on this machine, with the stand-ins of stubs/ for SQL Server and WhatsApp Web:
#   ./run.sh test    installs what it needs, builds, runs the tests
#   ./run.sh start   builds and starts the stand-ins, Xvfb and the service under mono-service (files in run/)
#   ./run.sh stop    stops the service (SIGTERM: OnStop quits Chrome), then the stand-ins and Xvfb
set -euo pipefail
cd "$(dirname "$0")"
run=$PWD/run
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete chromium chromium-driver xvfb sqlite3
}

build() {
    dotnet build tests/SoltaNex.Tests
    dotnet build stubs/SqlServer
    dotnet build stubs/WhatsAppWeb
}

# Starts the stand-ins and Xvfb in the background, and sets the service's environment: the display for the
# first sign-in's visible Chrome, and the proxy through which the internet check reaches the WhatsApp Web stand-in.
standins() {
    mkdir -p "$run"
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 "$run/soltanex.db" db/schema.sql stubs/SqlServer/data.sql \
        > "$run/sqlserver.log" 2>&1 &
    echo $! > "$run/sqlserver.pid"
    dotnet stubs/WhatsAppWeb/bin/Debug/net10.0/WhatsAppWeb.dll --urls http://127.0.0.1:5080 --outbox "$run/outbox.txt" \
        > "$run/whatsappweb.log" 2>&1 &
    echo $! > "$run/whatsappweb.pid"
    Xvfb -displayfd 3 -screen 0 1280x1024x24 3> "$run/display" > "$run/xvfb.log" 2>&1 &
    echo $! > "$run/xvfb.pid"
    for _ in $(seq 100); do
        if [ -s "$run/display" ] && (: > /dev/tcp/127.0.0.1/1433 && : > /dev/tcp/127.0.0.1/5080) 2> /dev/null; then
            export DISPLAY=:$(cat "$run/display") http_proxy=http://127.0.0.1:5080 no_proxy=localhost,127.0.0.1
            return
        fi
        sleep 0.2
    done
    echo "the stand-ins did not start: see run/*.log" >&2
    return 1
}

start() {
    build
    standins
    cp src/SoltaNex/AJB.ini "$run/C:\\SLNREPORTS\\AJB.ini"
    mono-service -l:"$run/service.lock" -d:"$run" "$PWD/src/SoltaNex/bin/Debug/net48/SoltaNex.exe"
    echo "Started. Log: run/C:\\SLNREPORTS\\WAPPLOG.txt, queue: run/soltanex.db, delivered: run/outbox.txt"
}

stop() {
    if [ -f "$run/service.lock" ]; then
        pid=$(cat "$run/service.lock")
        kill "$pid" 2> /dev/null || true
        while kill -0 "$pid" 2> /dev/null; do sleep 0.5; done
        rm -f "$run/service.lock"
    fi
    for name in sqlserver whatsappweb xvfb; do
        [ -f "$run/$name.pid" ] && { kill "$(cat "$run/$name.pid")" 2> /dev/null || true; rm -f "$run/$name.pid"; }
    done
}

test() {
    install
    build
    trap stop EXIT
    standins
    WHATSAPP_OUTBOX=$run/outbox.txt dotnet test tests/SoltaNex.Tests --no-build
}

case "${1:-}" in
    test | start | stop) "$1" ;;
    *) echo "usage: ./run.sh test | start | stop" >&2; exit 2 ;;
esac
