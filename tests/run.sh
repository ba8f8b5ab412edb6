#!/bin/bash
# Builds everything, runs all tests under Mono (in Xvfb, as some tests open the consent dialog)
# and prints the plain closing line "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
dotnet build Security.slnx -nologo -v q
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
export MONO_IOMAP=all http_proxy=http://127.0.0.1:3128 no_proxy=127.0.0.1,localhost
bash stubs/providers/start.sh
bash stubs/sqlserver/start.sh
trap "bash stubs/providers/start.sh stop; bash stubs/sqlserver/start.sh stop; bash site.sh stop 8005; bash site.sh stop 8009" EXIT
bash site.sh 005_EasyOAuthWebClientSample/src 8005
bash site.sh 009_OAuthWebClient/src 8009
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Security.Tests.dll -xml tests/bin/results.xml "$@" || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print("%d passed, %d failed" % (int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", "0"))))
PY
exit $status
