#!/bin/bash
# Installs what the build, the site and the tests need on a new Debian machine (as root).
set -e
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light >/dev/null
