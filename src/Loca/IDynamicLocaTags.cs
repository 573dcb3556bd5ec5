/*
 * Lets an object supply a list of LocaTag entries on request.
 */
using System.Collections.Generic;

namespace SelviNia.Loca
{
    public interface IDynamicLocaTags
    {
        List<LocaTag> GetLocaTags();
    }
}
