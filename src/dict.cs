/*
 * Translates UI strings through the Resources resource set and starts the program with the main
 * dictionary window.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace dict {
   public class Dict {
      private static readonly ResourceManager RM = 
            new ResourceManager("Resources",Assembly.GetExecutingAssembly());

      public static String res(String aRes) {
      // use here ISO string resource name
        String ret = aRes;
        // When no translation is found, or the lookup throws, the key itself is shown.
        try {
           String s = RM.GetString(aRes);
           if (s!=null) ret = s;
        }catch (Exception e) {
           Console.WriteLine("res exception: {0}",e);
        }
        return ret;
      }

      public static void Main(string[] args) {
         Application.Run(new DictForm());
      }
   }
}
