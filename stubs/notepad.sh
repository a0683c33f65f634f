#!/bin/sh
# Stands in for Windows Notepad as the program calls it, "notepad.exe /p <file>": prints the file's text (UTF-8) on the
# default printer, laid out in Courier by Ghostscript's gslp.ps, which reads Latin-1.
[ "$1" = /p ] || exit 0
texto=$(mktemp)
iconv -f UTF-8 -t ISO-8859-1 "$2" > "$texto"
gs -q --permit-file-read="$texto" -sDEVICE=ps2write -o - -- gslp.ps -qB "$texto" | lp
rm "$texto"
