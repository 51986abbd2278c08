using System;
using GardeRo.UI;

namespace GardeRo
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceManager(typeof(App)).Run(args);
        }
    }
}
