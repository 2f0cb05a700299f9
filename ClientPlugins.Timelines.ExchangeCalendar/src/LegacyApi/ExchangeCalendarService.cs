/*
 * Fetches calendar items from an Exchange SOAP web service for one user. It builds an HTTPS
 * binding with Basic authentication and sets the caller's user name and password on the generated
 * client. It then requests the items between two dates, capped at 100 entries. On success it
 * closes the client; on failure it aborts the client and rethrows.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

public class ExchangeCalendarService
{
    public static IEnumerable<Exchange365WS.CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
        var exchangeUri = new Uri("https://exchange.example/ews/services.wsdl");
            
        var binding = new BasicHttpBinding();

        binding.Security.Mode = BasicHttpSecurityMode.Transport;
        binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

        var endpointAddress = new EndpointAddress(exchangeUri);
        var client = new Exchange365WS.ExchangeServicePortTypeClient(binding, endpointAddress);
        client.ClientCredentials.UserName.UserName = username;
        client.ClientCredentials.UserName.Password = password;

        var request = new Exchange365WS.CalendarViewType();
        request.StartDate = from;
        request.EndDate = to;
        request.MaxEntriesReturned = 100;
        // Without the Specified flag the generated serializer leaves MaxEntriesReturned out of the
        // request, so the 100-entry cap would not be sent.
        request.MaxEntriesReturnedSpecified = true;

        try
        {
            var res = client.GetCalendarItems(request);
            client.Close();
            return res;
        }
        catch
        {
            // A failed call can leave the channel faulted, where Close would throw.
            client.Abort();
            throw;
        }
    }
}
