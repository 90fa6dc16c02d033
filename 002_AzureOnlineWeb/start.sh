#!/bin/bash
# Builds the web site and serves it on 127.0.0.1:PORT under Apache 2 with mod_mono;
# the ASP.NET side runs in mod-mono-server4 on 127.0.0.1:BACKEND_PORT (PORT + 1 when not given).
# Ctrl-C or a kill of this script stops both servers.
set -e
site=$(cd "$(dirname "$0")" && pwd)
export PORT=${1:?usage: start.sh PORT [BACKEND_PORT]}
export BACKEND_PORT=${2:-$((PORT + 1))}
export APACHE_RUN_DIR=$(mktemp -d)
dotnet build "$site/Azure.Online.Web.csproj" -nologo -v q
trap 'kill $mono $apache 2>/dev/null; wait; rm -rf "$APACHE_RUN_DIR"' EXIT
trap 'exit 130' INT TERM
mod-mono-server4 --port "$BACKEND_PORT" --address 127.0.0.1 --applications "/:$site" --nonstop &
mono=$!
apache2 -f "$site/apache.conf" -X &
apache=$!
echo "Serving http://127.0.0.1:$PORT/"
wait
