#!/usr/bin/env bash
# Builds the subassembly and the Civil 3D stand-in, then loads the subassembly in a fresh folder for each case, as Civil 3D does.
set -u
cd "$(dirname "$0")/.."
dotnet build -v q src/ArcGIS_Urban_Workflow/ArcGIS_Urban_Workflow.csproj && dotnet build -v q stubs/Civil3D/Civil3D.csproj || exit 1
root=$(mktemp -d)
trap 'rm -rf "$root"' EXIT
proxy=9f1b528e95f14363be05527a558de595_Proxy.dll
passed=0
failed=0
fresh() { dir=$(mktemp -d -p "$root"); cp -r stubs/Civil3D/bin/Debug/net48/. src/ArcGIS_Urban_Workflow/bin/Debug/net48/ArcGIS_Urban_Workflow.dll "$dir"; }
load() { (cd "$dir" && mono Civil3D.exe ArcGIS_Urban_Workflow.dll Subassembly.Citybord_V2020 2>err); }
edit() { sed -i s/%Version_Proxy%/edited/ "$dir/ProxyDllTemplate.tpl"; }
check() { if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi; }

# (a) first load builds the proxy and forwards each call to it, in the order called
fresh; out=$(load)
check "proxy built on first load" '[ -f "$dir/$proxy" ]'
i=0
for job in GetLogicalNames GetInputParameters GetOutputParameters Draw; do
	i=$((i + 1))
	check "$job" '[ "$(sed -n ${i}p <<<"$out")" = "$job Citybord_V2020 9f1b528e95f14363be05527a558de595 13.2.1758.0" ]'
done

# (b) a proxy newer than the template is reused
fresh; load >/dev/null; edit; touch -d '1 hour ago' "$dir/ProxyDllTemplate.tpl"
check "proxy reused" '[ "$(load)" = "$out" ]'

# (c) a template newer than the proxy is recompiled
fresh; load >/dev/null; edit; touch -d '1 hour ago' "$dir/$proxy"
check "proxy rebuilt" '[ "$(load | tail -1)" = "Draw Citybord_V2020 9f1b528e95f14363be05527a558de595 edited" ]'

# (d) a template that does not compile fails the load
fresh; echo broken >"$dir/ProxyDllTemplate.tpl"
check "broken template fails" '! load && grep -q "Failed to compile assembly from source!" "$dir/err"'

# (e) an existing proxy is used when no template is beside the host
fresh; load >/dev/null; rm "$dir/ProxyDllTemplate.tpl"
check "proxy used without template" '[ "$(load)" = "$out" ]'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
