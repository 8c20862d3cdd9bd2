#!/bin/bash
# Stand-in for an installed LitesNavi: makes the sample installation (stubs/SampleInstall) and starts the tools in it.
#   litesnavi.sh install [DIR]        make the installation in DIR (default $LITESNAVI_SAMPLE/LitesNavi) unless the
#                                     registry already names one
#   litesnavi.sh start-db             start its SQL Server (the service MSSQLSERVER = the SQL Server stand-in)
#   litesnavi.sh run-certupdate       start LitesNavi_CertUpdate_201801 (its window on $DISPLAY)
#   litesnavi.sh run-authiniupdate    start LitesNavi_AuthIniUpdate (its window on $DISPLAY)
# run-*: make the installation if there is none, start the SQL Server service and the mail servers (stubs/mail),
# then the tool as its users start it. Build first (dotnet build Security.slnx).
# Environment: LITESNAVI_SAMPLE (default /tmp/litesnavi-sample); Mono's registry is $LITESNAVI_SAMPLE/registry
# unless MONO_REGISTRY_PATH is set.
set -e
ROOT=$(cd "$(dirname "$0")/../.." && pwd)
BASE=${LITESNAVI_SAMPLE:-/tmp/litesnavi-sample}
export MONO_IOMAP=all MONO_PATH="$ROOT/bin/fx${MONO_PATH:+:$MONO_PATH}" MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$BASE/registry}

install() { mono "$ROOT/bin/SampleInstall.exe" install "${1:-$BASE/LitesNavi}"; }
start_db() { mono "$ROOT/bin/SampleInstall.exe" start-db; }
run() {
    install
    start_db
    "$ROOT/stubs/mail/mailserver.sh" status || "$ROOT/stubs/mail/mailserver.sh" start
    cd "$ROOT/bin"
    exec mono "$1"
}

case "$1" in
    install) install "$2" ;;
    start-db) start_db ;;
    run-certupdate) run LitesNavi_CertUpdate_201801.exe ;;
    run-authiniupdate) run LitesNavi_AuthIniUpdate.exe ;;
    *) echo "usage: $0 install [DIR] | start-db | run-certupdate | run-authiniupdate" >&2; exit 2 ;;
esac
