#!/usr/bin/env bash
# Programı başlatır: bash scripts/start.sh
set -e
cd "$(dirname "$0")/.."
source scripts/setup.sh
dotnet build src -v q -nologo
exec mono src/bin/Debug/net48/Mobile_Socket.exe
