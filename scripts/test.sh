#!/usr/bin/env bash
# Derler ve testleri çalıştırır: bash scripts/test.sh
set -e
cd "$(dirname "$0")/.."
source scripts/setup.sh
find "$FB_DIR" -name "test_*.fdb" -mmin +60 -delete
dotnet test tests/Mobile_Socket.Tests "$@"
