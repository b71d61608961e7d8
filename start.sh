#!/usr/bin/env bash
# Starts the Dashboard with its stand-ins: a host install folder of stub programs, moto_server as
# S3 and the cloud gateway, and the credential variables as the signed-in user's. Stops what it
# started when the window closes.
set -e
cd "$(dirname "$0")"
dotnet build Security.sln

run=${TMPDIR:-/tmp}/security-dashboard
host=$run/host
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT

# The host's install folder; its settings file stays from one start to the next.
mkdir -p "$host"
cp stubs/{Edge,DesMgr,SECopySettingsWizard}/bin/Debug/net48/*.exe "$host"
[ -f "$host/HostSettings.xml" ] || echo '<settings units="mm" />' > "$host/HostSettings.xml"

# S3 and the cloud gateway
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
moto_server -H 127.0.0.1 -p "$port" > "$run/moto.log" 2>&1 &
pids+=($!)
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:$port AWS_DEFAULT_REGION=us-east-1 AWS_EC2_METADATA_DISABLED=true
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-dashboard} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-dashboard} AWS_SESSION_TOKEN=${AWS_SESSION_TOKEN:-dashboard}
until curl -s "$AWS_ENDPOINT_URL_S3" > /dev/null; do sleep 0.2; done
aws s3 mb s3://discovery-prefs > /dev/null
aws s3 mb s3://gateway > /dev/null
aws s3 cp stubs/MPInstaller/bin/Debug/net48/MPInstaller.exe s3://gateway/mp/MPInstaller.exe > /dev/null
signed=$(aws s3 presign s3://gateway/mp/MPInstaller.exe)
echo "{\"major\":\"220\",\"MP\":\"5\",\"URL\":\"$AWS_ENDPOINT_URL_S3/gateway/mp/MPInstaller.exe\",\"signedURL\":\"$signed\"}" |
    aws s3 cp - s3://gateway/versions.json --acl public-read > /dev/null

# The Dashboard's settings point at all of these.
cp -r 002_Dashboard/src/bin/Debug/net48/. "$run"
sed -i -e "/\"ExistingSEInstallFolder\"/{n;s#<value>.*</value>#<value>$host</value>#}" \
    -e "/\"CloudGatewayURL\"/{n;s#<value>.*</value>#<value>$AWS_ENDPOINT_URL_S3/gateway/versions.json</value>#}" "$run/Dashboard.exe.config"

if [ -z "$DISPLAY" ]; then
    n=57
    while [ -e /tmp/.X11-unix/X$n ]; do n=$((n + 1)); done
    Xvfb :$n -screen 0 1280x1024x24 -nolisten tcp > /dev/null 2>&1 &
    pids+=($!)
    export DISPLAY=:$n
    until [ -e /tmp/.X11-unix/X$n ]; do sleep 0.2; done
fi
echo "Host install folder: $host; S3 and gateway: $AWS_ENDPOINT_URL_S3; DISPLAY=$DISPLAY"
mono "$run/Dashboard.exe"
