#!/usr/bin/env bash
# Stand-in for the updater's download page: serves a folder on 127.0.0.1 with Python's static
# file server, whose listing links each "QAA v<version>.zip" as FindLatestVersion reads it.
#   bash stubs/download-page.sh [folder] [port]     (default: the current folder, port 8000)
exec python3 -m http.server --bind 127.0.0.1 "${2:-8000}" --directory "${1:-.}"
