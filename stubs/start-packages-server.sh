#!/usr/bin/env bash
# Fills out/server with the stand-in packages and the sample configuration for the sample cash box
# (access token c2VjcmV0LXRva2Vu) and starts the stand-in packages server on localhost.
# Usage: stubs/start-packages-server.sh [port] [configuration.json]
set -euo pipefail
cd "$(dirname "$0")/.."
port=${1:-19080}
cashbox=out/server/6c1a4ff5-6f2b-4b58-a3a5-d2f8e1a0b001
mkdir -p "$cashbox"
for project in stubs/jalrobex.ifPOS stubs/jalrobex.Middleware.Abstractions stubs/packages/*/; do
    dotnet pack "$project" -v q -nologo -o out/server
done
cp "${2:-stubs/samples/configuration.json}" "$cashbox/configuration.json"
printf c2VjcmV0LXRva2Vu > "$cashbox/accesstoken"
exec dotnet run --project stubs/jalrobex.PackagesServer -- "$PWD/out/server" "$port"
