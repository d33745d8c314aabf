/*
 * Features that GetABLE3OrganisationFeaturesAsync can report for an organisation; values count up
 * from zero in declaration order, so inserting a member renumbers every member after it.
 */
namespace ABLEWeb.Enums
{
    public enum ABLE3Feature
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
        UsersManagement,
        ResourceDirectory,
        Dashboard,
        AdvancedAnalytics,
        WebApp
    }
}
