/*
 * Builds URL strings, either a query string appended to a base URL or path parts joined with
 * slashes. The static methods forward to one shared instance.
 */
using System.Collections;
using System.Text;

public class URLBuilder {

    private static URLBuilder instance = new URLBuilder();

    public static string BuildURLStatic(string baseUrl, IDictionary config = null, StringModifier modifier = null)
    {
        return instance.BuildURL(baseUrl, config, modifier);
    }

    public static string JoinURLStatic(params string[] domains)
    {
        return instance.JoinURL(domains);
    }

    public string BuildURL(string baseUrl, IDictionary config = null, StringModifier modifier = null)
    {
        StringBuilder sb     = new StringBuilder(baseUrl);
        IDictionaryEnumerator it = (config != null) ? config.GetEnumerator() : null;
        if (it != null && it.MoveNext())
        {
            sb.Append('?');
            while (true)
            {
                string param = it.Key.ToString();
                string value = (it.Value != null) ? it.Value.ToString() : string.Empty;
                if (modifier != null)
                {
                    param = modifier(param);
                    value = modifier(value);
                }
                sb.AppendFormat("{0}={1}", param, value);
                if (it.MoveNext())
                {
                    sb.Append('&');
                }
                else
                {
                    break;
                }
            }
        }
        return sb.ToString();
    }

    public string JoinURL(params string[] domains)
    {
        StringBuilder url = new StringBuilder();
        int i = 0;
        while (true)
        {
            url.Append(domains[i++]);
            if (url[url.Length-1] != '/')
            {
                url.Append('/');
            }
            if (i >= domains.Length)
            {
                break;
            }
        }

        return url.ToString();
    }
}
