#!/usr/bin/env bash
# Builds the launcher, packs the stand-in packages into the `packages` folder beside the exe, puts a
# sample configuration.json there and starts the launcher offline with its own service folder.
# Usage: stubs/start-launcher.sh [configuration.json] [more -key=value arguments]
set -euo pipefail
cd "$(dirname "$0")/.."
configuration=${1:-stubs/samples/configuration.json}
bin=001_jalrobexservicelauncher/bin/Debug/net48
dotnet build 001_jalrobexservicelauncher/jalrobex.service.launcher.csproj -v q -nologo
for project in stubs/jalrobex.ifPOS stubs/jalrobex.Middleware.Abstractions stubs/packages/*/; do
    dotnet pack "$project" -v q -nologo -o "$bin/packages"
done
cp "$configuration" "$bin/configuration.json"
exec mono "$bin/jalrobex.service.launcher.exe" -useoffline=true -cashboxid=6c1a4ff5-6f2b-4b58-a3a5-d2f8e1a0b001 \
    -servicefolder="$PWD/out/launcher" -telemetry-optout=true "${@:2}"
