/*
 * Holds the string keys of a push notification payload and the path strings that name app
 * destinations. Because these are const, each assembly that uses them copies the values in, so
 * changing one means rebuilding those assemblies.
 */
namespace ABLEWeb.Constants;

public static class PushNotificationConstants
{
    public static class Paths
    {
        public static class Shared
        {
            public const string NewsArticle = "club-news";
            public const string ContactDirectory = "contact-directory";
            public const string Survey = "organisation-survey";
            public const string Video = "h2bsafer-updates";
            public const string SafetyCentre = "online-safety-centre";
            public const string SocialMedia = "social-media";
            public const string Alerts = "alerts";
            public const string CoursePage = "course-page";
            public const string CourseMenu = "course-menu";
            public const string DigitalTest = "digital-test";
            public const string QuickQuiz = "quick-quiz";
            public const string NewsAndUpdates = "news-updates";
        }
    }
    /// <summary>
    /// The keys mix snake_case and camelCase, so each must be written exactly as given here.
    /// </summary>
    public static class PayloadKeys
    {
        public const string Path = "path";
        public const string Roles = "roles";
        public const string Link = "link";
        public const string Code = "code";
        public const string CourseCode = "course_code";
        /// <summary>
        /// The key string ends in _key, unlike the member name.
        /// </summary>
        public const string CourseGroup = "course_group_key";
        public const string NotificationId = "notificationId";
    }
}
