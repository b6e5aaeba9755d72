#:project ../src/DotNetExtensions.csproj
// Runs a program with one argument string through Processes.Call and prints what it gave.
// Usage: dotnet run example/Example.cs -- <program> "<arguments>"
using System;
using GalvoNex.DotNetExtensions;

var exitCode = Processes.Call(args[0], args.Length > 1 ? args[1] : "", out var standardOutput, out var standardError);
Console.WriteLine("Exit code: " + exitCode);
Console.WriteLine("Standard output: " + standardOutput);
Console.WriteLine("Standard error: " + standardError);
