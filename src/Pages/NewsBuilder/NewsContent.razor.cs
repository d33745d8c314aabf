using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ABLEWeb.Models;
using ABLEWeb.Shared.Components;

namespace ABLEWeb.Pages.NewsBuilder
{
    public partial class NewsContent
    {
    }
}
