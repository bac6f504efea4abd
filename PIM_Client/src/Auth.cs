/*
 * Holds a username and password and, only when the method name is "BasicAuth", turns them into the
 * Base64 of UTF-8 "username:password"; every other name yields an empty string. Disposing only
 * sets a flag.
 */
using System;
using System.Text;

namespace PIM_Client
{
    public class Auth : IDisposable
    {
        #region "Dispose"
        private bool disposed = false;

        #endregion

        public string username;
        public string password;

        #region "Dispose funcions"

        public Auth(string username, string password)
        {
            this.username = username;
            this.password = password;
        }
        /// <summary>
        /// Example: username "a" and password "b" join to "a:b", bytes 0x61 0x3A 0x62, which encode
        /// to "YTpi".
        /// </summary>
        public string AuthMethod(String method) {
            string retVal = "";

            if(method == "BasicAuth") {
                retVal += Convert.ToBase64String(new UTF8Encoding().GetBytes(username + ":" + password));
            }
            return retVal;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            { 
                this.disposed = true;
            }
        }
        #endregion 
        

        
    }	
}
