/*
 * Data contract holding a program file name, its argument string and the working directory to
 * start it in.
 */
namespace Calmedor.ComLib;

using System.Runtime.Serialization;

[DataContract]
public class CommandLineParams
{
    [DataMember] public string FileName { get; set; }
    [DataMember] public string Args { get; set; }
    [DataMember] public string WorkingDirectory { get; set; }
}
