#!/usr/bin/env bash
# Kurulum: eksik Debian paketlerini kurar, Xvfb ve Firebird 3'ü başlatır, ortam değişkenlerini verir.
# test.sh ve start.sh bunu "source" ile okur. Tekrar çalıştırılabilir; root olarak çalışır.
set -e
need=()
command -v mono >/dev/null 2>&1 || need+=(mono-complete)
command -v Xvfb >/dev/null 2>&1 || need+=(xvfb)
command -v openbox >/dev/null 2>&1 || need+=(openbox)
command -v xprop >/dev/null 2>&1 || need+=(x11-utils)
command -v isql-fb >/dev/null 2>&1 || need+=(firebird3.0-server)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

export DISPLAY=${DISPLAY:-:99}
if ! xdpyinfo >/dev/null 2>&1; then
  rm -f "/tmp/.X${DISPLAY#:}-lock" "/tmp/.X11-unix/X${DISPLAY#:}"
  (Xvfb "$DISPLAY" -screen 0 1024x768x24 >/dev/null 2>&1 &)
  for _ in $(seq 50); do xdpyinfo >/dev/null 2>&1 && break; sleep 0.1; done
fi
# Pencere yöneticisi: simge durumuna küçültme (tepsi) onsuz çalışmaz.
wm_running() {
  local id; id=$(xprop -root _NET_SUPPORTING_WM_CHECK 2>/dev/null | grep -o '0x[0-9a-f]*')
  [ -n "$id" ] && xprop -id "$id" >/dev/null 2>&1
}
if ! wm_running; then
  (openbox >/dev/null 2>&1 &)
  for _ in $(seq 50); do wm_running && break; sleep 0.1; done
fi

ss -ltn 2>/dev/null | grep -q ':3050 ' || service firebird3.0 start >/dev/null
for _ in $(seq 50); do ss -ltn | grep -q ':3050 ' && break; sleep 0.2; done
eval "$(grep '^ISC_PASSWORD=' /etc/firebird/3.0/SYSDBA.password)"
export FB_HOST=localhost FB_USER=SYSDBA FB_PASSWORD="$ISC_PASSWORD"
export FB_DIR=/var/lib/firebird/3.0/data
# Sayılar SQL metnine kültürle yazılabilir: değişmez kültür sabitlenir.
export LANG=C.UTF-8 LC_ALL=C.UTF-8
export MONO_IOMAP=all
