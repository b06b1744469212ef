namespace DorleVan.Shared.Utils
{
    public static class JavaScriptSnippets
    {
        public const string InitDarkModeFunctions = @"  function setDarkModeEnabled(isEnabled) {
    const backgroundMinLum = isEnabled ? 0.05 : 0.95;
    const backgroundMaxLum = isEnabled ? 0.15 : 1;
    const textMinLum = isEnabled ? 0.9 : 0;
    const textMaxLum = isEnabled ? 1 : 0.1;

    shiftBackgroundColor('html', backgroundMinLum, backgroundMaxLum)
    shiftBackgroundColor('body', backgroundMinLum, backgroundMaxLum)
    shiftTextColor('body', textMinLum, textMaxLum);
    shiftTextColor('article', textMinLum, textMaxLum);
    shiftTextColor('div', textMinLum, textMaxLum);
    shiftTextColor('p', textMinLum, textMaxLum);
    shiftTextColor('h1', textMinLum, textMaxLum);
    shiftTextColor('h2', textMinLum, textMaxLum);
    shiftTextColor('h3', textMinLum, textMaxLum);
    shiftTextColor('h4', textMinLum, textMaxLum);
    shiftTextColor('h5', textMinLum, textMaxLum);
    shiftTextColor('h6', textMinLum, textMaxLum);
    setTextColor('a', isEnabled ? '#6497FF' : '#0000ee');
  }

  function shiftBackgroundColor(tag, minLum, maxLum) {
    for(const element of document.getElementsByTagName(tag) ) {
      const color = rgbStringAsHex(window.getComputedStyle(element).backgroundColor);
      element.style.backgroundColor = shiftLuminosity(color, minLum, maxLum);
    }
  }

  function shiftTextColor(tag, minLum, maxLum) {
    for(const element of document.getElementsByTagName(tag) ) {
      const color = rgbStringAsHex(window.getComputedStyle(element).color);
      element.style.color = shiftLuminosity(color, minLum, maxLum);
    }
  }

  function setTextColor(tag, colorHex) {
    for(const element of document.getElementsByTagName(tag) ) {
      element.style.color = colorHex;
    }
  }

  function shiftLuminosity(colorHex, minLum, maxLum) {
    let [r, g, b] = hexToRgb(colorHex);
    
    // Normalize the RGB values to 0-1
    r /= 255;
    g /= 255;
    b /= 255;

    // Calculate current luminosity
    const currentLuminosity = 0.2126 * r + 0.7152 * g + 0.0722 * b; 

    // If the current luminosity is very close to zero (almost black), directly set to gray
    if (currentLuminosity === 0) {
      const grayValue = Math.round(maxLum * 255);
      return rgbToHex(grayValue, grayValue, grayValue);
    }

    // shift luminosity between min and max
    const newLuminosity = minLum + (maxLum - minLum) * currentLuminosity;

    // Determine the scaling factor
    const scaleFactor = newLuminosity / currentLuminosity;

    // Apply the scaling factor to the RGB components
    r = Math.min(Math.max(r * scaleFactor, 0), 1);
    g = Math.min(Math.max(g * scaleFactor, 0), 1);
    b = Math.min(Math.max(b * scaleFactor, 0), 1);

    // Convert back to 0-255 range and round to the nearest integer
    r = Math.round(r * 255);
    g = Math.round(g * 255);
    b = Math.round(b * 255);

    return rgbToHex(r, g, b);
  }

  function hexToRgb(hex) {
    const bigint = parseInt(hex.slice(1), 16);
    const r = (bigint >> 16) & 255;
    const g = (bigint >> 8) & 255;
    const b = bigint & 255;
    return [r, g, b];
  }

  function rgbToHex(r, g, b) {
    return '#' + ((1 << 24) + (r << 16) + (g << 8) + b).toString(16).slice(1).toUpperCase();
  }

  function rgbStringAsHex(rgbString) {
    // rgbString looks like e.g. 'rgb(10, 10, 10)'
    const matches = rgbString.match(/\d+/g);    

    if (matches) {
      const r = parseInt(matches[0]);
      const g = parseInt(matches[1]);
      const b = parseInt(matches[2]);

      return rgbToHex(r, g, b);
    } else {
      return rgbString;
    }
  }";

        public static string SetDarkModeEnabled(bool isEnabled)
        {
            return "setDarkModeEnabled(" + isEnabled.ToString().ToLower() + ")";
        }

        public static string SetIsTextSelectable(bool isTextSelectable)
        {
            return $@"var css = '*{{-webkit-touch-callout: {(isTextSelectable ? "default" : "none")}; -webkit-user-select: {(isTextSelectable ? "auto" : "none")}}}';
var head = document.head || document.getElementsByTagName('head')[0];
var style = document.createElement('style');
style.type = 'text/css';
style.appendChild(document.createTextNode(css));
head.appendChild(style);";
        }

        public static string SetDarkModeViaTailwindCssEnabled(bool isEnabled)
        {
            if (isEnabled)
                return "document.documentElement.classList.add('dark')";
            return "document.documentElement.classList.remove('dark')";
        }

        public static string SetTextZoom(int textZoom)
        {
            var fontSize = 16 * textZoom / 100;

            return $@"document.getElementsByTagName('html')[0].style.fontSize='{fontSize}px';
document.getElementsByTagName('body')[0].style.fontSize='{fontSize}px';
var articles = document.getElementsByTagName('article');
if(articles && articles.length > 0) {{
    articles[0].style.fontSize='{fontSize}px'
}}";
        }
    }
}
