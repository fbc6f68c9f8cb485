namespace FenmeBex.Activities.DTO
{
    /// <summary>
    /// Kind of an HPContainer. The farm solution produces LoginPass, SPAccess and PrintNode; the actions read the
    /// same values under their own names.
    /// </summary>
    public enum ContainerType
    {
        LoginPass = 0,
        Credentials = LoginPass,
        LoginPassUnencrypted = LoginPass,
        SPAccess = 1,
        Token = SPAccess,
        TokenOnly = SPAccess,
        PrintNode = 2,
        TokenWithParameters = PrintNode,
        GoogleCloudPrint = 3,
        LoginPassEncrypted = GoogleCloudPrint,
        Yammer = 4,
        Exchange = 5,
        AAD = 6,
        TWITTER = 7,
    }
}
