/*
 * Wraps a JavaScript date picker in a Blazor component. After the first render it works out a
 * selectable date window from the business-day configuration and a list of holidays, then passes
 * them with the element reference to a JavaScript initializer. Dates the user picks come back
 * through OnChange and reach the parent through ValueChanged. The Value setter also raises
 * ValueChanged, which keeps two-way binding in sync.
 */
using BELMEZA.TOS.Shared;
using BELMEZA.TOS.Web.Shared.State;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BELMEZA.TOS.Web.RCL.Components.JQuery
{
    public partial class DatePickerComponent : ComponentBase
    {
        [Inject]
        IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IApplicationState _applicationState { get; set; }

        private DateTime? _value;

        [Parameter]
        public DateTime? Value
        {
            get => _value;
            set
            {
                // Returning early on an equal value stops the parent's echo of a bound value from
                // raising ValueChanged a second time.
                if (_value == value)
                {
                    return;
                }

                _value = value;
                //For two-way binding
                ValueChanged.InvokeAsync(Value);
            }
        }

        private string DatePickerFormat { get; set; }

        [Parameter]
        public string Format { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string Class { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        [Parameter]
        public bool DisplayWithFilteredDate { get; set; }

        [Parameter]
        public DateTime? MinDate { get; set; }

        [Parameter]
        public DateTime? MaxDate { get; set; }

        [Parameter]
        public EventCallback<DateTime?> ValueChanged { get; set; }

        protected override void OnInitialized()
        {
            //Set default format
            Format = string.IsNullOrEmpty(Format) ? "mm/dd/yy" : Format;
            // DatePickerFormat is not a parameter, so this default is the format the JavaScript
            // picker receives.
            DatePickerFormat = string.IsNullOrEmpty(DatePickerFormat) ? "mm/dd/yy" : DatePickerFormat;
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if(firstRender)
            {
                // Runs only once, because currentElement exists only after rendering and the
                // picker must not be set up again on later renders.
                await RenderDatePicker();
            }
        }

        ElementReference currentElement { get; set; }

        private async Task RenderDatePicker()
        {
            DateTime currentDate = DateTime.Now;
            string minimumBusinessDay = _applicationState.DWDBusinessDayConfiguration.Minimum;
            string maximumBusinessDay = _applicationState.DWDBusinessDayConfiguration.Maximum;
            // Both limits are counted in business days, and int.Parse throws if the configured
            // strings are not integers. MaxDate is counted from MinDate rather than from today,
            // and both replace any MinDate or MaxDate passed in as parameters.
            MinDate = DateTime.Parse(Util.GetDWDDateAfterNBusinessDays(currentDate, int.Parse(minimumBusinessDay), false));
            MaxDate = DateTime.Parse(Util.GetDWDDateAfterNBusinessDays((DateTime)MinDate, int.Parse(maximumBusinessDay), false));
            int endYear = MaxDate.Value.Year;
            List<DateTime> dwdHolidays = new List<DateTime>();
            // Collects holidays for every year from the current year through MaxDate's year. For
            // example, if today is in 2024 and MaxDate falls in 2025, holidays for both 2024 and
            // 2025 are loaded.
            for (int year = currentDate.Year; year <= endYear; year++)
            {
                dwdHolidays.AddRange(Util.GetDWDHolidaysForYear(year));
            }
            List<string> holidays = new List<string>();
            foreach (DateTime holiday in dwdHolidays)
            {
                holidays.Add(holiday.ToString("MM/dd/yyyy"));
            }
            await JSRuntime.InvokeVoidAsync("siteFunction.InitDatePickerwithSelect", currentElement, DatePickerFormat, DisplayWithFilteredDate, holidays, MinDate, MaxDate);
        }

        private void OnChange(ChangeEventArgs e)
        {
            // Input that does not parse is ignored, so ValueChanged only ever receives valid
            // dates.
            if (DateTime.TryParse(e.Value.ToString(), out DateTime result))
            {
                ValueChanged.InvokeAsync(result);
            }
        }
    }
}
