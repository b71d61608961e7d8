# Sourced by start.sh and test.sh with a folder for the logs: starts moto_server on 127.0.0.1 (the
# S3 and cloud gateway stand-in) and, where no DISPLAY is given, an Xvfb. On exit both are stopped
# by their process ids.
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
moto_server -H 127.0.0.1 -p "$port" > "$1/moto.log" 2>&1 &
pids+=($!)
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:$port AWS_DEFAULT_REGION=us-east-1 AWS_EC2_METADATA_DISABLED=true

if [ -z "$DISPLAY" ]; then
    rm -f "$1/display"
    Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp 3> "$1/display" > /dev/null 2>&1 &
    pids+=($!)
    until [ -s "$1/display" ]; do sleep 0.2; done
    export DISPLAY=:$(cat "$1/display")
fi
until curl -s "$AWS_ENDPOINT_URL_S3" > /dev/null; do sleep 0.2; done
