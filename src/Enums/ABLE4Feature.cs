/*
 * Features that GetABLE4OrganisationFeaturesAsync reports; News through PushNotifications share
 * names and the numbers 0 to 11 with ABLE3Feature, but WebApp is 18 here and 16 there.
 */
namespace ABLEWeb.Enums
{
    public enum ABLE4Feature
    {
        News,
        ContactDirectory,
        SafeguardingDirectory,
        Surveys,
        Tests,
        Customisation,
        Tutorials,
        AbsenceReporting,
        iAcademy,
        FormSubmissions,
        Accounts,
        PushNotifications,
        Integrations,
        AuthorityDirectory,
        ConcernReporting,
        TravelTracker,
        NoticeBoards,
        NationalDirectory,
        WebApp
    }
}
