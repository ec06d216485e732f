/// <summary>
/// The publisher's services that Pops reaches; Pops.BuildRoutes gives each its address.
/// </summary>
public enum Route
{
    LOGIN,
    REGISTER,
    AUTH,
    GET_INVENTORY,
    GET_OFFERS,
    ORDER_GRATIS_OFFER,
    NEWS_FEED,
    EPUB_FILE,
    TELEMETRY,
    RESET_PASSWORD,
    GET_OWNED_PRODUCTS
}

public delegate void JSONCallback(JSONObject response);

public delegate void Callback();
