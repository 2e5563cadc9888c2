#!/usr/bin/env bash
# Derler ve testleri çalıştırır: bash scripts/test.sh
set -e
cd "$(dirname "$0")/.."
source scripts/setup.sh
rm -f "$FB_DIR"/test_*.fdb
dotnet test tests/Mobile_Socket.Tests "$@"
