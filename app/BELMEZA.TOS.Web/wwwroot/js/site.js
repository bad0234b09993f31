// Functions the portal's library (BELMEZA.TOS.Web.RCL) calls through IJSRuntime.
(function () {
    'use strict';

    // ---- Navigation links and full screen (PageComponentBase.SetNavLinkToActive, TopNavMenu) ----
    window.tos = {
        clearActiveNavLinks: function () {
            document.querySelectorAll('.tos-nav .nav-link.active, #homeNavLink, #faqNavLink, #helpNavLink').forEach(function (a) {
                a.classList.remove('active');
                a.removeAttribute('aria-current');
            });
        },

        setNavLinkToActive: function (id) {
            var link = document.getElementById(id);
            if (link) {
                link.classList.add('active');
                link.setAttribute('aria-current', 'page');
            }
        },

        toggleFullScreen: function () {
            var doc = document;
            if (doc.fullscreenElement || doc.webkitFullscreenElement) {
                var exit = doc.exitFullscreen || doc.webkitExitFullscreen;
                if (exit) { return exit.call(doc); }
            } else {
                var el = doc.documentElement;
                var request = el.requestFullscreen || el.webkitRequestFullscreen;
                if (request) { return request.call(el); }
            }
        }
    };

    // ---- Date picker (DatePickerComponent) ----

    // "2025-03-14T00:00:00" (a .NET DateTime as JSON) -> local Date of that day; null when absent.
    function parseJsonDate(value) {
        if (value === null || value === undefined || value === '') { return null; }
        if (value instanceof Date) { return new Date(value.getFullYear(), value.getMonth(), value.getDate()); }
        var m = /^(\d{4})-(\d{2})-(\d{2})/.exec(String(value));
        if (m) { return new Date(+m[1], +m[2] - 1, +m[3]); }
        var d = new Date(value);
        return isNaN(d.getTime()) ? null : new Date(d.getFullYear(), d.getMonth(), d.getDate());
    }

    function pad2(n) { return (n < 10 ? '0' : '') + n; }

    // Date -> "MM/dd/yyyy", the form of the holiday list.
    function toMMddyyyy(date) {
        return pad2(date.getMonth() + 1) + '/' + pad2(date.getDate()) + '/' + date.getFullYear();
    }

    window.siteFunction = {
        /**
         * Makes the element a jQuery UI datepicker that allows only the days from minDate to maxDate; with
         * displayWithFilteredDate, weekends and the holidays ("MM/dd/yyyy") cannot be picked either. A picked
         * date raises the input's change event, which DatePickerComponent.OnChange receives.
         */
        InitDatePickerwithSelect: function (element, format, displayWithFilteredDate, holidays, minDate, maxDate) {
            if (!element || !window.jQuery || !jQuery.fn.datepicker) { return; }
            var $el = jQuery(element);
            var holidaySet = {};
            (holidays || []).forEach(function (h) { holidaySet[String(h)] = true; });

            if ($el.hasClass('hasDatepicker')) {
                $el.datepicker('destroy');
            }
            $el.datepicker({
                dateFormat: format || 'mm/dd/yy',
                minDate: parseJsonDate(minDate),
                maxDate: parseJsonDate(maxDate),
                beforeShowDay: function (date) {
                    if (displayWithFilteredDate) {
                        var day = date.getDay();
                        if (day === 0 || day === 6) { return [false, 'tos-weekend', 'Weekend']; }
                        if (holidaySet[toMMddyyyy(date)]) { return [false, 'tos-holiday', 'Holiday']; }
                    }
                    return [true, '', ''];
                },
                onSelect: function () {
                    // Blazor listens for 'change' at the document root, so the event must bubble.
                    this.dispatchEvent(new Event('change', { bubbles: true }));
                }
            });
        }
    };

    // ---- Address autocomplete (ProcessTransferComponent, GoogleMapAddressComponent) ----

    var ADDRESS_INPUT_IDS = ['buyerMailingAddressLocation', 'mailing-Address'];

    // Google place -> "line|city|state|zip" for ProcessTransferComponent.updateBuyerMailingAddress.
    function placeToValue(place) {
        var parts = {};
        ((place && place.address_components) || []).forEach(function (c) {
            (c.types || []).forEach(function (t) {
                if (!(t in parts)) { parts[t] = c; }
            });
        });
        var longName = function (t) { return parts[t] ? parts[t].long_name : ''; };
        var shortName = function (t) { return parts[t] ? parts[t].short_name : ''; };
        var line = [longName('street_number'), longName('route')].filter(Boolean).join(' ');
        return [line, longName('locality'), shortName('administrative_area_level_1'), longName('postal_code')].join('|');
    }

    window.initAutocomplete = function () {
        if (!(window.google && google.maps && google.maps.places && google.maps.places.Autocomplete)) {
            console.warn('initAutocomplete: Google Places is not loaded.');
            return;
        }
        ADDRESS_INPUT_IDS.forEach(function (id) {
            var input = document.getElementById(id);
            if (!input || input.dataset.tosAutocomplete === 'on') { return; }
            input.dataset.tosAutocomplete = 'on';
            var autocomplete = new google.maps.places.Autocomplete(input, {
                types: ['address'],
                componentRestrictions: { country: 'us' },
                fields: ['address_components', 'formatted_address']
            });
            autocomplete.addListener('place_changed', function () {
                var place = autocomplete.getPlace();
                if (!place || !place.address_components) { return; }
                DotNet.invokeMethodAsync('BELMEZA.TOS.Web.RCL', 'updateBuyerMailingAddress', placeToValue(place))
                    .catch(function (e) { console.error(e); });
            });
        });
    };

    // Exposed for checks of the value format.
    window.tos.placeToValue = placeToValue;
})();
