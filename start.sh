#!/usr/bin/env bash
# Starts the Dashboard with its stand-ins: a host install folder of stub programs, moto_server as
# S3 and the cloud gateway, and the credential variables as the signed-in user's. Stops what it
# started when the window closes.
set -e
cd "$(dirname "$0")"
dotnet build Security.sln

run=${TMPDIR:-/tmp}/security-dashboard
host=$run/host

# The host's install folder; its settings file stays from one start to the next.
mkdir -p "$host"
cp stubs/{Edge,DesMgr,SECopySettingsWizard}/bin/Debug/net48/*.exe "$host"
[ -f "$host/HostSettings.xml" ] || echo '<settings units="mm" />' > "$host/HostSettings.xml"

# S3 and the cloud gateway, and a display where none is given
. ./services.sh "$run"
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-dashboard} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-dashboard} AWS_SESSION_TOKEN=${AWS_SESSION_TOKEN:-dashboard}
aws s3 mb s3://discovery-prefs > /dev/null
aws s3 mb s3://gateway > /dev/null
aws s3 cp stubs/MPInstaller/bin/Debug/net48/MPInstaller.exe s3://gateway/mp/MPInstaller.exe > /dev/null
signed=$(aws s3 presign s3://gateway/mp/MPInstaller.exe)
echo "{\"major\":\"220\",\"MP\":\"5\",\"URL\":\"$AWS_ENDPOINT_URL_S3/gateway/mp/MPInstaller.exe\",\"signedURL\":\"$signed\"}" |
    aws s3 cp - s3://gateway/versions.json --acl public-read > /dev/null

# The Dashboard's settings point at all of these.
cp -r Dashboard/src/bin/Debug/net48/. "$run"
sed -i -e "/\"ExistingSEInstallFolder\"/{n;s#<value>.*</value>#<value>$host</value>#}" \
    -e "/\"CloudGatewayURL\"/{n;s#<value>.*</value>#<value>$AWS_ENDPOINT_URL_S3/gateway/versions.json</value>#}" "$run/Dashboard.exe.config"

echo "Host install folder: $host; S3 and gateway: $AWS_ENDPOINT_URL_S3; DISPLAY=$DISPLAY"
mono "$run/Dashboard.exe"
