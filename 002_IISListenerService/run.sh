#!/usr/bin/env bash
# Builds the IIS listener into 002_IISListenerService/install, installs it and starts it under
# mono-service in the network namespace iis, with the sample sites of the IIS stand-in. `bash run.sh stop` stops it.
set -e
cd "$(dirname "$0")"
dir=$PWD/install
if [ "$1" = stop ]; then
  kill "$(cat "$dir/service.lock")"
  exit
fi
bash ../setup.sh
dotnet build src -o "$dir"
cd "$dir"
[ -e applicationHost.config ] || cp ../applicationHost.sample.config applicationHost.config
mono /usr/lib/mono/4.5/installutil.exe IISListenerService.exe
# Mono's installutil does not write the ImagePath that Windows' service manager would; the
# service reads its log folder from it.
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\IISListener\", \"ImagePath\", \"$dir/IISListenerService.exe\");"
# Mono gives the machine's network addresses for its host name, where the sites listen; in the
# network namespace iis, which holds only loopback, that is 127.0.0.1.
ip netns list | grep -qw iis || { ip netns add iis; ip netns exec iis ip link set lo up; }
MONO_IOMAP=all ip netns exec iis mono-service -l:service.lock -d:"$dir" -m:IISListener IISListenerService.exe
