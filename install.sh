#!/bin/bash
# Installs what the machine needs to build, run and test the project (Debian).
set -e
DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth openssl ca-certificates nginx mono-fastcgi-server4
