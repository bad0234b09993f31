#!/usr/bin/env bash
# Starts the portal on this machine: the web API stand-in (http://127.0.0.1:5100) and the
# WebAssembly app (http://127.0.0.1:5000). Open http://127.0.0.1:5000/ in a browser; Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build stubs/TOSWebApi
dotnet build app/BELMEZA.TOS.Web   # runs npm install for Bootstrap/jQuery/jQuery UI the first time

dotnet run --no-build --project stubs/TOSWebApi &
api=$!
trap 'kill $api 2>/dev/null || true' EXIT

dotnet run --no-build --project app/BELMEZA.TOS.Web --urls http://127.0.0.1:5000
