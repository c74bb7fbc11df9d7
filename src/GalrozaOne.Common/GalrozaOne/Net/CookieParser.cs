/*
 * Turns HTTP cookie header text into System.Net CookieCollection objects. ParseSetCookie reads
 * response Set-Cookie headers and makes one cookie per header. In each header the first name=value
 * pair is the cookie, and the later pairs are its attributes. ParseCookie reads a request Cookie
 * header, where every pair is a separate cookie with no attributes. The class holds no fields, so
 * the two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GalrozaOne.Utility;

namespace GalrozaOne.Net
{
    public class CookieParser
    {
        public CookieCollection ParseSetCookie(IEnumerable<string> setCookieHeaders)
        {
            string path = default!;
            bool secure = default, httpOnly = default;
            string? name;
            int i;
            string? value;
            string[] nameValues;
            CookieCollection cookies = new CookieCollection();

            foreach (string setCookieHeader in setCookieHeaders)
            {
                string[] parts = setCookieHeader.Split([';'], StringSplitOptions.RemoveEmptyEntries);
                string domain;
                string? cookieValue;
                string key;
                Cookie cookie;
                // latest date
                // IMPORTANT to initialize to null, HTTP dates (rfc5424, rfc2822) would never be less than cookie date min value
                DateTime? latest = null;

                // Reset for each header because these variables live outside the loop; without it
                // one header's Path, Secure or HttpOnly would carry into the next cookie.
                path = null!;
                secure = false;
                httpOnly = false;
                domain = null!;
                name = null;
                cookieValue = null;
                for (i = 0; i < parts.Length; i++)
                {
                    // Splitting into at most two pieces keeps any later '=' in the value, so
                    // "a=b=c" gives key "a" and value "b=c"; a part with no '=' gets an empty
                    // value.
                    nameValues = parts[i].Trim().Split(['='], 2);
                    key = nameValues[0].Trim();
                    value = nameValues.Length > 1 ? nameValues[1].Trim() : string.Empty;
                    switch (true)
                    {
                        // Cases are tried in order, so while no name is set the first part is
                        // taken as the cookie whatever its key; later parts are matched
                        // case-insensitively as attributes, and unknown ones such as Max-Age are
                        // ignored.
                        case true when name == null:
                            // the first one is the cookie value
                            name = key;
                            cookieValue = value;
                            break;
                        case true when key.ToLower() == "expires":
                            // DateTime.Parse throws a FormatException on text it can't read, which
                            // ends the whole call.
                            latest = DateTime.Parse(value);
                            break;
                        case true when key.ToLower() == "domain":
                            domain = value;
                            break;
                        case true when key.ToLower() == "path":
                            path = value;
                            break;
                        case true when key.ToLower() == "secure":
                            secure = true;
                            break;
                        case true when key.ToLower() == "httponly":
                            httpOnly = true;
                            break;
                    }
                }

                // A header whose first part has an empty name, such as "=x", adds no cookie.
                if (!name.IsNullOrEmpty())
                {
                    cookie = new Cookie(name, cookieValue, path, domain);
                    cookie.Expires = latest ?? DateTime.MinValue;  // required for session (!= permanent) cookies
                    cookie.Secure = secure;
                    cookie.HttpOnly = httpOnly;
                    cookies.Add(cookie);
                }
            }
            return cookies;
        }

        public CookieCollection ParseCookie(string cookieHeader)
        {
            CookieCollection cookies;
            // Each pair becomes its own cookie, so "a=1; b=2" yields cookies a and b with no path
            // or domain.
            string[] parts = cookieHeader.Split([';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            cookies = new CookieCollection();
            foreach (string part in parts)
            {
                string[] nameValues = part.Split(['='], 2);
                string name = nameValues[0].Trim();
                string value = nameValues.Length > 1 ? nameValues[1].Trim() : string.Empty;
                Cookie cookie = new Cookie(name, value, null, null);
                cookies.Add(cookie);
            }
            return cookies;
        }
    }
}
