// Stand-in for the SEPRestClient library of the e-invoice platform's maker, which no registry serves: only the members this project calls.
// The one caller (SEPRegistrationCommand, `using static SEPRestClient.SEPRequestHelper`) names this class and takes no member from it.
namespace SEPRestClient;

public static class SEPRequestHelper
{
}
