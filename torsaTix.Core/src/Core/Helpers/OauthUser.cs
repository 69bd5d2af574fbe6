namespace torsaTix.Core.Helpers
{
    /// <summary>
    /// The signed-in user's profile as the sign-in service returns it (JSON field names).
    /// </summary>
    public class OauthUser
    {
        public long id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string email { get; set; }
    }
}
