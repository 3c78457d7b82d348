/*
 * Builds a display name from the instance's runtime class name, dropping a trailing "Api" so
 * subclasses name themselves.
 */
using System;

namespace FreeTrial.Services.Rest
{
   public class RestApi
   {
      public virtual string Name
      {
         get
         {
            var name = GetType().Name;
            if( name.EndsWith("Api", StringComparison.CurrentCulture) )
            {
               // Cuts the three suffix characters, so "UsersApi" becomes "Users".
               name = name.Substring(0, name.Length - 3);
            }
            return name;
         }
      }
   }
}
