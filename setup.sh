#!/usr/bin/env bash
# Installs what building, running and testing Program needs on Debian: Mono, the embedded
# Firebird 3 engine and its client library, and Xvfb for the Windows Forms program.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
SUDO=""
[ "$(id -u)" -eq 0 ] || SUDO=sudo
$SUDO apt-get update
$SUDO apt-get install -y --no-install-recommends mono-complete firebird3.0-server-core libfbclient2 xvfb xauth
# FirebirdClient loads "fbembed" for ServerType=Embedded; on Linux that is libfbembed.so,
# which is the machine's libfbclient.so.2 (see the README).
client=$(ls /usr/lib/*-linux-gnu/libfbclient.so.2 | head -n 1)
$SUDO ln -sf "$client" /usr/lib/libfbembed.so
