/*
 * Uses reflection to find a public property named Email and removes every occurrence of "Google
 * Workspace - " from its value, changing the given object in place and returning it. Objects
 * without that property, or with a null value, pass through unchanged.
 */
using System;
using System.Reflection;

namespace PhishingReporter.Helper
{
    public class RequestInputHelper
    {
        public static T ModifyRequest<T>(T requestObj)
        {
            if (requestObj == null)
            {
                return requestObj;
            }

            PropertyInfo prop = requestObj.GetType().GetProperty("Email");

            if (prop != null)
            {
                var value = prop.GetValue(requestObj);

                if (value != null)
                {
                    string newValue = value.ToString()
                        .Replace("Google Workspace - ", "");

                    prop.SetValue(requestObj, newValue);
                }
            }

            return requestObj;
        }
    }
}
