#!/usr/bin/env bash
# Builds the launcher, packs the stand-in packages into the `packages` folder beside the exe, puts a
# sample configuration.json there and starts the launcher offline with its own service folder.
# Usage: stubs/start-launcher.sh [configuration.json] [more -key=value arguments]
set -euo pipefail
cd "$(dirname "$0")/.."
configuration=${1:-stubs/samples/configuration.json}
bin=jalrobex.service.launcher/bin/Debug/net48
dotnet build jalrobex.service.launcher/jalrobex.service.launcher.csproj -v q -nologo
for project in stubs/jalrobex.ifPOS stubs/jalrobex.Middleware.Abstractions stubs/packages/*/; do
    dotnet pack "$project" -v q -nologo -o "$bin/packages"
done
# Older versions (stubs/samples/configuration-older.json), packed again from the same projects in the layout the
# launcher installs each from: below 1.3 lib/net40, 1.3.0 lib/net461.
pack_older() {
    dotnet pack "stubs/packages/$1" -v q -nologo -o "$bin/packages" -p:IsPackable=true -p:PackageVersion="$2" -p:NuspecFile="$PWD/stubs/packages/older.nuspec" \
        -p:NuspecProperties=\"id=$1\;version=$2\;framework=$3\;file=${4:-$1.dll}\"
}
pack_older jalrobex.Middleware.Queue.InMemory 1.2.0 net40
pack_older jalrobex.Middleware.Queue.InMemory 1.3.0 net461
pack_older jalrobex.Middleware.SCU.AT.InMemory 1.2.0 net40
pack_older jalrobex.Middleware.SCU.DE.InMemory 1.3.0 net461
pack_older jalrobex.Middleware.Helper.Log 1.2.0 net40 jalrobex.Middleware.Helper.Log.net40.dll
cp "$configuration" "$bin/configuration.json"
exec mono "$bin/jalrobex.service.launcher.exe" -useoffline=true -cashboxid=6c1a4ff5-6f2b-4b58-a3a5-d2f8e1a0b001 \
    -servicefolder="$PWD/out/launcher" -telemetry-optout=true "${@:2}"
