#!/usr/bin/env bash
# Stands in for the shop's printer (a device): a virtual PDF printer "PDF" of CUPS; each job lands as a PDF in /var/spool/cups-pdf/salida.
set -euo pipefail
paquetes="cups printer-driver-cups-pdf poppler-utils libgdiplus fonts-urw-base35 gcc libc6-dev"
if ! dpkg -s $paquetes >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $paquetes
fi
salida=/var/spool/cups-pdf/salida
mkdir -p "$salida"
chmod 1777 "$salida"
sed -i -E "s|^#? *Out .*|Out $salida|; s|^#? *AnonDirName .*|AnonDirName $salida|; s|^#? *Label .*|Label 1|" /etc/cups/cups-pdf.conf
pidof cupsd >/dev/null || cupsd
for i in $(seq 50); do LC_ALL=C lpstat -r | grep -q "is running" && break; sleep 0.2; done
lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
# The driver: Mono's System.Drawing draws and prints through it (impresora-pdf.c), and it hands on to libgdiplus.
controlador=/usr/local/lib/libgdiplus-impresora.so
gcc -shared -fPIC -o "$controlador.nuevo" "$(dirname "$0")/impresora-pdf.c" "$(ldconfig -p | awk '/libgdiplus\.so\.0 /{print $NF; exit}')" -ldl
mv "$controlador.nuevo" "$controlador"
sed -i "/dll=\"gdiplus\" /d; s#^\(\s*\)<dllmap dll=\"gdiplus.dll\" target=\"[^\"]*\"/>#\1<dllmap dll=\"gdiplus\" target=\"$controlador\"/>\n\1<dllmap dll=\"gdiplus.dll\" target=\"$controlador\"/>#" /usr/lib/mono/gac/System.Drawing/4.0.0.0__*/System.Drawing.dll.config
# Notepad, which the plain text test page prints through (notepad.sh), found by its Windows name on the PATH.
install -m 755 "$(dirname "$0")/notepad.sh" /usr/local/bin/notepad.exe
