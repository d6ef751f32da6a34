#!/bin/bash
# テストの実行：ビルドして、xunit.console を Xvfb の下で動かす（日本語の環境で）
set -e
cd "$(dirname "$0")"
export LANG=ja_JP.UTF-8
dotnet build -c Release -v q Vector______________.Tests.csproj
cd bin/Release/net48
xvfb-run -a mono xunit.console.exe Vector______________.Tests.dll -noappdomain -parallel none
