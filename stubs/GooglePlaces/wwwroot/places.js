// Stand-in for the Google Maps JavaScript API's Places autocomplete (maps.googleapis.com ... &libraries=places),
// which cannot be had here. It offers google.maps.places.Autocomplete(input, options) with
// addListener('place_changed', cb) and getPlace(). There is no suggestion list: when the user leaves the input
// (change or blur) with an address typed as "123 MAIN ST, DENVER, CO 80202" (optionally ", USA"), that address
// becomes the place, with its parts in address_components, and 'place_changed' is raised.
// Text in another form raises nothing.
(function () {
    'use strict';

    var ADDRESS = /^\s*(\d+[A-Za-z]?(?:-\d+)?)\s+([^,]+?)\s*,\s*([^,]+?)\s*,\s*([A-Za-z]{2})\s+(\d{5})(?:-(\d{4}))?\s*(?:,\s*(?:USA|US|United States))?\s*$/;

    function component(longName, shortName, types) {
        return { long_name: longName, short_name: shortName, types: types };
    }

    // Turns "123 MAIN ST, DENVER, CO 80202" into a place like Google's; null when the text does not parse.
    function parseAddress(text) {
        var m = ADDRESS.exec(text || '');
        if (!m) {
            return null;
        }
        var streetNumber = m[1], route = m[2].replace(/\s+/g, ' '), city = m[3].replace(/\s+/g, ' ');
        var state = m[4].toUpperCase(), zip = m[5], zipSuffix = m[6];
        var parts = [
            component(streetNumber, streetNumber, ['street_number']),
            component(route, route, ['route']),
            component(city, city, ['locality', 'political']),
            component(state, state, ['administrative_area_level_1', 'political']),
            component('United States', 'US', ['country', 'political']),
            component(zip, zip, ['postal_code'])
        ];
        if (zipSuffix) {
            parts.push(component(zipSuffix, zipSuffix, ['postal_code_suffix']));
        }
        return {
            address_components: parts,
            formatted_address: streetNumber + ' ' + route + ', ' + city + ', ' + state + ' ' + zip + (zipSuffix ? '-' + zipSuffix : '') + ', USA',
            name: streetNumber + ' ' + route
        };
    }

    function Autocomplete(input, options) {
        if (!(this instanceof Autocomplete)) {
            return new Autocomplete(input, options);
        }
        var self = this;
        self._input = input;
        self._options = options || {};
        self._listeners = [];
        self._place = undefined;
        self._lastText = null;

        function onLeave() {
            var text = input.value;
            if (text === self._lastText) {
                return; // change and blur of the same edit report once
            }
            var place = parseAddress(text);
            if (!place) {
                return;
            }
            self._lastText = text;
            self._place = place;
            self._listeners.slice().forEach(function (l) {
                try { l.call(self); } catch (e) { console.error(e); }
            });
        }
        input.addEventListener('change', onLeave);
        input.addEventListener('blur', onLeave);
        input.addEventListener('input', function () { self._lastText = null; });
    }

    Autocomplete.prototype.addListener = function (eventName, handler) {
        var listeners = this._listeners;
        var entry = eventName === 'place_changed' ? handler : null;
        if (entry) {
            listeners.push(entry);
        }
        return {
            remove: function () {
                var i = listeners.indexOf(entry);
                if (i >= 0) { listeners.splice(i, 1); }
            }
        };
    };

    Autocomplete.prototype.getPlace = function () {
        return this._place;
    };

    Autocomplete.prototype.setFields = function () { };
    Autocomplete.prototype.setComponentRestrictions = function () { };
    Autocomplete.prototype.setTypes = function () { };

    window.google = window.google || {};
    window.google.maps = window.google.maps || {};
    window.google.maps.places = window.google.maps.places || {};
    window.google.maps.places.Autocomplete = Autocomplete;
    // Not part of Google's API: lets a test check the parsing.
    window.google.maps.places.__standInParseAddress = parseAddress;
})();
