#!/usr/bin/env bash
# Programı başlatır: bash scripts/start.sh [görev dosyası]
# Firebird'de src/Database/schema.sql'den bir veritabanı (çalıştırmalar arasında kalır), soket servis yer
# tutucusu (stubs/SocketService, hesap: demo / 1234567890 / demo) ve servise yönlendirilmiş program.
set -e
tasks=$(realpath "${1:-$(dirname "$0")/../stubs/SocketService/tasks.example.json}")
cd "$(dirname "$0")/.."
source scripts/setup.sh
export MOBILE_SOCKET_DB="$FB_DIR/mobile_socket.fdb"
if [ ! -f "$MOBILE_SOCKET_DB" ]; then
  echo "create database 'localhost:$MOBILE_SOCKET_DB' user '$FB_USER' password '$FB_PASSWORD' default character set UTF8;" | isql-fb -q
  for sql in src/Database/schema.sql stubs/SocketService/example-data.sql; do
    isql-fb -q -i "$sql" -user "$FB_USER" -password "$FB_PASSWORD" "localhost:$MOBILE_SOCKET_DB"
  done
fi
dotnet build stubs/SocketService -v q -nologo >/dev/null
dotnet build src -v q -nologo >/dev/null
port=${SOCKET_PORT:-5080}
mono stubs/SocketService/bin/Debug/net48/SocketService.exe "$port" demo demo 1234567890 1 \
  "$tasks" &
trap 'kill $!' EXIT
SOCKET_SERVICE_URL="http://127.0.0.1:$port/socket/" mono src/bin/Debug/net48/Mobile_Socket.exe
