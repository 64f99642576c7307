/*
 * Describes an Artifactory endpoint and its credentials. A class can carry several of these, and
 * BtArtifactoryService passes all of them to the connector, which chooses one.
 */
namespace Artifactory.Core.Imp.Service.Attributes;

using System.Text;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ConnectionAttribute : Attribute
{
    private readonly Encoding m_Encoding;
    private string m_AuthorizationKey;

    public string Url { get; set; } = string.Empty;

    public string Repository { get; set; } = string.Empty;

    public string ApiPrefix { get; set; } = string.Empty;

    internal ConnectionAttribute()
    {
        m_AuthorizationKey = string.Empty;
        m_Encoding = Encoding.GetEncoding("ISO-8859-1");
    }

    public string UserName { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// Computed once as Base64 of the ISO-8859-1 bytes of "UserName:Password", the HTTP Basic
    /// credential form, and then cached. Changing UserName or Password after the first read does
    /// not update it.
    /// </summary>
    public string AuthorizationKey
    {
        get
        {
            if (string.IsNullOrEmpty(m_AuthorizationKey))
            {
                m_AuthorizationKey = Convert.ToBase64String(m_Encoding.GetBytes(UserName + ":" + Password));
            }

            return m_AuthorizationKey;
        }
    }
}
