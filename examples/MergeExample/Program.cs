using System;
using System.Linq;

namespace ZFMergeConverter.Examples
{
    /// <summary>
    /// MergeExample output.pdf main.pdf [file.pdf...]: merges the files after main.pdf, stamps
    /// the demo watermark and saves PDF/A-3b, then prints what Convert returned.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: MergeExample <output.pdf> <main.pdf> [<file.pdf>...]");
                return 2;
            }
            Merge merge = new Merge();
            merge.OutputPath = args[0];
            merge.InputPath = args[1];
            merge.Files = args.Skip(2).ToArray();
            Console.WriteLine(merge.Convert());
            return 0;
        }
    }
}
