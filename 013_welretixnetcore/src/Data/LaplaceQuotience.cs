/*
 * Scores fingerprint matches into name, OS and device-vendor candidates, and merges several such
 * scorings into one. CheckFingerPrint divides each match weight by maxVal to get a Propability,
 * groups matches by their ids, and chooses between individual OSes or vendors and their parent
 * groups depending on how much probability the strongest candidates hold. GetBestChoice takes one
 * BasicFingerPrinter per source and scales each source by a factor built from points. The
 * Transform and merge helpers then join entries with equal Id and keep the top three in each
 * category. The Propability values are changed in place on the objects passed in, so the inputs
 * are altered by the merge.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.Session;
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.Data
{
    internal static class LaplaceQuotience
    {
        /// <summary>
        /// maxVal turns weights into fractions: a combined weight of 30 with maxVal 100 gives 0.3.
        /// With maxVal 0 the double division gives infinity or NaN rather than throwing.
        /// </summary>
        public static BasicFingerPrinter CheckFingerPrint(BasicFingerPrint[] fingers, double maxVal)
        {
            List<SelfConcept> vendors = new List<SelfConcept>();
            // Holds the NameIds already emitted, so later entries with the same id are neither
            // summed nor added a second time.
            List<Guid> namesId = new List<Guid>();
            for (int i = 0; i < fingers.Length; i++)
            {
                // Sums the weight of every later entry with the same NameId for the first one.
                // The caller's array is left as it is, so GetOs and GetVendors below read the
                // original weights.
                var weight = fingers[i].Weight;
                for (int k = i + 1; k < fingers.Length; k++)
                {
                    // Only an id that has passed the threshold is recorded. An id that failed is
                    // checked again at each of its later entries, summing from that entry onward
                    // only.
                    if (!namesId.Contains(fingers[i].NameId) && fingers[i].NameId == fingers[k].NameId)
                    {
                        weight += fingers[k].Weight;
                    }
                }
                // The threshold is strict: weights 15 and 5 with maxVal 100 give exactly 0.2, and
                // that name is left out.
                if (!namesId.Contains(fingers[i].NameId) && weight / maxVal > 0.2)
                {
                    namesId.Add(fingers[i].NameId);
                    vendors.Add(new SelfConcept()
                    {
                        Id = fingers[i].NameId,
                        Name = fingers[i].Name,
                        Propability = weight / maxVal
                    });
                }
            }
            BasicFingerPrinter result = new BasicFingerPrinter();
            result.Names = vendors.ToArray();
            var os = GetOs(fingers, maxVal);
            // When the OS candidates above 0.15 hold less than 0.43 in total, up to three OS
            // groups are reported instead of single OSes. Example: 0.3 and 0.1 sum to 0.3 above
            // 0.15, so groups are used. With 0.3 and 0.2 the sum is 0.5, so Oss keeps only 0.3,
            // because 0.2 is not above 0.23. Only one of Oss and OsGroups is assigned here.
            if (os.Where(y => y.Propability > 0.15).Sum(y => y.Propability) < 0.43)
            {
                result.OsGroups=GetOsGroup(os).Where(y => y.Propability > 0.15).OrderByDescending(y => y.Propability).Take(3).ToArray();
            }
            else
            {
                result.Oss=os.Where(y => y.Propability > 0.23).OrderByDescending(y => y.Propability).ToArray();
            }
            var names = GetVendors(fingers, maxVal);
            // The vendor test runs the other way from the OS test: vendors are listed individually
            // only when the strong ones sum above 0.43, and then with no threshold. A sum of
            // exactly 0.43 leads to groups here, while for OSes it leads to single entries.
            if (names.Where(y => y.Propability > 0.15).Sum(y => y.Propability) > 0.43)
            {
                result.DeviceVendors=names.OrderByDescending(y => y.Propability).ToArray();
            }
            else
            {
                result.DeviceGroups= GetSelfVendorGroups(names).Where(y => y.Propability > 0.23).OrderByDescending(y => y.Propability).ToArray();
            }
            return result;
        }
        /// <summary>
        /// Sums vendor probabilities per ParentId and keeps only groups whose total is above 0.3.
        /// Example: vendors of 0.2 and 0.15 under one parent give 0.35 and are kept, while a lone
        /// vendor of 0.25 is dropped. The group's name comes from the first vendor seen with that
        /// parent.
        /// </summary>
        private static SelfConceptDeviceGroupClass[] GetSelfVendorGroups(SelfConcept[] fingers)
        {
            var result = new Dictionary<Guid, SelfConceptDeviceGroupClass>();
            for (int i = 0; i < fingers.Length; i++)
            {
                if (result.ContainsKey(fingers[i].ParentId))
                {
                    result[fingers[i].ParentId].Propability += fingers[i].Propability;
                }
                else
                {
                    result.Add(fingers[i].ParentId, new SelfConceptDeviceGroupClass()
                    {
                        Id = fingers[i].ParentId,
                        Name = fingers[i].ParentName,
                        Propability = fingers[i].Propability,
                        DeviceVendor=new SelfConcept[] 
                        { 
                            fingers[i]
                        }
                    });
                }
            }
            return result.Values.Where(y=>y.Propability>0.3).ToArray();
        }
        /// <summary>
        /// Groups matches by OsDeviceId and skips Guid.Empty. Name and parent come from the first
        /// match in each group. Propability is the group's summed weight over maxVal: weights 20
        /// and 15 with maxVal 100 give 0.35. Each OS also gets its vendors from the same matches,
        /// keeping those above 0.1.
        /// </summary>
        private static SelfOs[] GetOs(BasicFingerPrint[] fingers, double maxVal)
        {
            Dictionary<Guid, List<BasicFingerPrint>> ids = new Dictionary<Guid, List<BasicFingerPrint>>();
            for (int i = 0; i < fingers.Length; i++) 
            {
                if (fingers[i].OsDeviceId != Guid.Empty)
                {
                    if (ids.ContainsKey(fingers[i].OsDeviceId))
                    {
                        ids[fingers[i].OsDeviceId].Add(fingers[i]);
                    }
                    else
                    {
                        ids.Add(fingers[i].OsDeviceId, new List<BasicFingerPrint>
                        {
                            fingers[i]
                        });
                    }
                }
            }
            var res=new SelfOs[ids.Count];
            for (int i = 0; i < res.Length; i++)
            {
                // ElementAt walks the dictionary's enumeration, which cannot change here because
                // the dictionary is not modified after the first loop.
                var it = ids.ElementAt(i);
                res[i] = new SelfOs();
                res[i].Name = it.Value[0].OsName;
                res[i].ParentId = it.Value[0].OsDeviceGroupId;
                res[i].ParentName = it.Value[0].OsClass;
                res[i].Propability = it.Value.Sum(y => y.Weight) / maxVal;
                res[i].Id = it.Key;
                res[i].Names = GetVendors(it.Value.ToArray(), maxVal).Where(y=>y.Propability>0.1).ToArray();
            }
            return res;
        }
        /// <summary>
        /// Sums OS probabilities per ParentId and collects those OSes under the group. No threshold
        /// is applied here; CheckFingerPrint filters at 0.15 and keeps three.
        /// </summary>
        private static SelfOsGroup[] GetOsGroup(SelfOs[] fingers)
        {
            var result = new Dictionary<Guid,SelfOsGroup>();
            for (int i = 0; i < fingers.Length; i++)
            {
                if (result.ContainsKey(fingers[i].ParentId))
                {
                    result[fingers[i].ParentId].Propability += fingers[i].Propability;
                    // The Os array is rebuilt with one more element on each append, so earlier
                    // arrays handed out are not extended.
                    var list = result[fingers[i].ParentId].Os.ToList();
                    list.Add(fingers[i]);
                    result[fingers[i].ParentId].Os = list.ToArray();
                }
                else
                {
                    result.Add(fingers[i].ParentId, new SelfOsGroup()
                    {
                        Id = fingers[i].ParentId,
                        Name = fingers[i].ParentName,
                        Propability = fingers[i].Propability,
                        Os = new SelfOs[]
                        {
                            fingers[i]
                        }
                    });
                }
            }
            return result.Values.ToArray();
        }
        /// <summary>
        /// Groups matches by DeviceNameId, skipping Guid.Empty, and sums weight over maxVal. Parent
        /// id and type come from the first match of each vendor.
        /// </summary>
        private static SelfConcept[] GetVendors(BasicFingerPrint[] fingers, double maxVal)
        {
            var res = new Dictionary<Guid, SelfConcept>();
            for (int i = 0; i < fingers.Length; i++)
            {
                if (fingers[i].DeviceNameId != Guid.Empty)
                {
                    if (res.ContainsKey(fingers[i].DeviceNameId))
                    {
                        res[fingers[i].DeviceNameId].Propability += fingers[i].Weight / maxVal;
                    }
                    else
                    {
                        res.Add(fingers[i].DeviceNameId, new SelfConcept()
                        {
                            Id = fingers[i].DeviceNameId,
                            Name = fingers[i].DeviceVendor,
                            Propability = fingers[i].Weight / maxVal,
                            ParentId=fingers[i].DeviceGroupId,
                            ParentName= fingers[i].DeviceType
                        });
                    }
                }
            }
            return res.Values.ToArray();
        }
        /// <summary>
        /// points needs at least three entries, and basics may hold at most three, since source i
        /// is scaled by pointz[i]. Example: points {20, 10, 0} average 10, giving factors 2.6, 1.0
        /// and 0. Equal points {10, 10, 10} give 1.3, 1.0 and 1.1, favouring the first source. An
        /// average of 0 makes every factor NaN or infinity.
        /// </summary>
        internal static BasicFingerPrinter GetBestChoice(BasicFingerPrinter[] basics, int[] points)
        {
            BasicFingerPrinter result = new BasicFingerPrinter();
            var avg = points.Average();
            double[] pointz = new double[] { (points[0] * 1.3) / avg, points[1] / avg, (points[2] * 1.1) / avg };
            // Takes the first address any method found. FirstOrDefault returns null when no method
            // has one, and the address is then left null.
            result.IpAddress = basics.FirstOrDefault(y => y.IpAddress != null)?.IpAddress;
            result.MacAddress = basics.FirstOrDefault(x => x.MacAddress != null)?.MacAddress;
            // Each category is merged on its own. A source whose array for that category is null
            // is skipped and does not count toward the divisor.
            result.Names = TransformNames(basics.Select(y => y.Names).ToList(), pointz);
            result.Oss = TransformOS(basics.Select(y => y.Oss).ToList(), pointz);
            result.OsGroups = TransformOSGroups(basics.Select(y => y.OsGroups).ToList(), pointz);
            result.DeviceVendors = TransformNames(basics.Select(y => y.DeviceVendors).ToList(), pointz);
            result.DeviceGroups = TransformDeviceGroups(basics.Select(y => y.DeviceGroups).ToList(), pointz);
            return result;
        }
        /// <summary>
        /// Each source's groups and their vendors are multiplied by pointz[i] divided by the number
        /// of non-null sources. With two sources at 1.3 and 1.0, the factors are 0.65 and 0.5. The
        /// scaling writes into the caller's objects.
        /// </summary>
        private static SelfConceptDeviceGroupClass[] TransformDeviceGroups(List<SelfConceptDeviceGroupClass[]> list, double[] points)
        {
            List<SelfConceptDeviceGroupClass> result = new List<SelfConceptDeviceGroupClass>();
            int count = list.Count(y => y != null);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    double point = points[i] / count;
                    for (int j = 0; j < list[i].Length; j++)
                    {
                        list[i][j].Propability *= point;
                        if (list[i][j].DeviceVendor != null && list[i][j].DeviceVendor.Length > 0)
                        {
                            for (int k = 0; k < list[i][j].DeviceVendor.Length; k++)
                            {
                                list[i][j].DeviceVendor[k].Propability *= point;
                            }

                        }
                        result.Add(list[i][j]);
                    }
                }
            }
            if (result.Count > 0)
            {
                // The first object seen for an Id is kept and gathers the probability and vendors
                // of later duplicates, so that input instance is the one returned.
                Dictionary<Guid, SelfConceptDeviceGroupClass> corrector = new Dictionary<Guid, SelfConceptDeviceGroupClass>();
                foreach (var element in result)
                {
                    if (corrector.ContainsKey(element.Id))
                    {
                        corrector[element.Id].Propability += element.Propability;
                        if (element.DeviceVendor != null && element.DeviceVendor.Length > 0)
                        {
                            if(corrector[element.Id].DeviceVendor != null && corrector[element.Id].DeviceVendor.Length > 0)
                            {
                                var vendors = corrector[element.Id].DeviceVendor.ToList();
                                vendors.AddRange(element.DeviceVendor);
                                corrector[element.Id].DeviceVendor = vendors.ToArray();
                            }
                            else corrector[element.Id].DeviceVendor = element.DeviceVendor;
                        }
                    }
                    else corrector.Add(element.Id, element);
                }
                // Within the top three groups, duplicate vendors are summed and cut to three by
                // GetSubConcept. This does not change the groups' own probabilities, so sorting
                // again below returns the same three.
                foreach (var element in corrector.Values.OrderByDescending(y => y.Propability).Take(3).ToList())
                {
                    if(element.DeviceVendor != null && element.DeviceVendor.Length > 0)
                    {
                        element.DeviceVendor = GetSubConcept(element.DeviceVendor.ToList());
                    }
                }
                return corrector.Values.OrderByDescending(y => y.Propability).Take(3).ToArray();
            }
            // An empty result gives null, not an empty array, matching the other Transform
            // methods.
            return null;
        }
        /// <summary>
        /// Scales three levels with the same per-source factor: the group, each OS in it, and each
        /// OS's vendor names. All three change in place.
        /// </summary>
        private static SelfOsGroup[] TransformOSGroups(List<SelfOsGroup[]> list, double[] points)
        {
            List<SelfOsGroup> result = new List<SelfOsGroup>();
            int count= list.Count(y=>y!=null);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    double point = points[i] / count;
                    for (int j = 0; j < list[i].Length; j++)
                    {
                        list[i][j].Propability *= point;
                        if (list[i][j].Os != null && list[i][j].Os.Length > 0)
                        {
                            for (int k = 0; k < list[i][j].Os.Length; k++)
                            {
                                list[i][j].Os[k].Propability *= point;
                                if (list[i][j].Os[k].Names != null && list[i][j].Os[k].Names.Length > 0)
                                {
                                    for (int a = 0; a < list[i][j].Os[k].Names.Length; a++)
                                    {
                                        list[i][j].Os[k].Names[a].Propability *= point;
                                    }
                                }
                            }
                            
                        }
                        result.Add(list[i][j]);
                    }
                }
            }
            if (result.Count > 0)
            {
                // Duplicate groups are merged, and their OS lists are merged one level down inside
                // GetSelfOsGroups.
                return GetSelfOsGroups(result);
            }
            return null;
        }
        /// <summary>
        /// Scales each OS and its vendor names by pointz[i] over the count of non-null sources,
        /// then merges and trims to three in GetSelfOs.
        /// </summary>
        private static SelfOs[] TransformOS(List<SelfOs[]> list, double[] points)
        {
            List<SelfOs> result = new List<SelfOs>();
            int cnt = list.Count(y => y != null);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    double point = points[i] / cnt;
                    for (int j = 0; j < list[i].Length; j++)
                    {
                        list[i][j].Propability *= point;
                        if (list[i][j].Names != null && list[i][j].Names.Length > 0)
                        {
                            for (int k = 0; k < list[i][j].Names.Length; k++)
                            {
                                list[i][j].Names[k].Propability *= point;
                            }
                            
                        }
                        result.Add(list[i][j]);
                    }
                }
            }
            if (result.Count > 0)
            {
                return GetSelfOs(result);
            }
            return null;
        }
        /// <summary>
        /// Source order matters, because index i chooses the factor: names from the first source
        /// get the 1.3 boost before division by the count.
        /// </summary>
        private static SelfConcept[] TransformNames(List<SelfConcept[]> list, double[] points)
        {
            List<SelfConcept> result = new List<SelfConcept>();
            int cnt=list.Count(y=>y!=null);
            for(int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    for (int j = 0; j < list[i].Length; j++)
                    {
                        // Example: 0.4 from the first source, with two non-null sources and factor
                        // 1.3, becomes 0.26.
                        list[i][j].Propability = list[i][j].Propability * points[i] / cnt;
                        result.Add(list[i][j]);
                    }
                }
            }
            if (result.Count > 0)
            {
                return GetSubConcept(result);
            }
            return null;
        }
        /// <summary>
        /// Sums Propability for entries with equal Id into the first instance seen, then returns up
        /// to three, highest first. Example: entries A 0.2, B 0.1 and A 0.15 give A 0.35, then B
        /// 0.1.
        /// </summary>
        private static SelfConcept[] GetSubConcept(List<SelfConcept> result)
        {
            Dictionary<Guid,SelfConcept> res=new Dictionary<Guid,SelfConcept>();
            foreach(var element in result) 
            { 
                if(res.ContainsKey(element.Id))
                {
                    res[element.Id].Propability += element.Propability;
                }
                else res.Add(element.Id, element);
            }
            return res.Values.OrderByDescending(y=>y.Propability).Take(3).ToArray();
        }
        /// <summary>
        /// Merges OSes by Id, summing probability and joining their vendor-name lists. It then
        /// keeps the top three and reduces each one's names to its three strongest with
        /// GetSubConcept.
        /// </summary>
        private static SelfOs[] GetSelfOs(List<SelfOs> result)
        {
            Dictionary<Guid, SelfOs> validate = new Dictionary<Guid,SelfOs>();
            foreach (var element in result)
            {
                if (validate.ContainsKey(element.Id))
                {
                    validate[element.Id].Propability += element.Propability;
                    if(element.Names!=null && element.Names.Length > 0)
                    {
                        if (validate[element.Id].Names != null && validate[element.Id].Names.Length > 0)
                        {
                            var list= validate[element.Id].Names.ToList();
                            list.AddRange(element.Names);
                            validate[element.Id].Names = list.ToArray();
                        }
                        else validate[element.Id].Names=element.Names;
                    }
                }
                else validate.Add(element.Id, element);
            }
            // Trimming happens before the names are merged, so names are combined only for the
            // OSes that are returned.
            var selfOs = validate.Values.OrderByDescending(y => y.Propability).Take(3).ToArray();
            for (int i = 0; i < selfOs.Length; i++)
            {
                if (selfOs[i].Names != null && selfOs[i].Names.Length > 0)
                {
                    selfOs[i].Names = GetSubConcept(selfOs[i].Names.ToList());
                }
            }
            return selfOs.ToArray();
        }
        /// <summary>
        /// Merges OS groups by Id, summing probability and joining their OS lists. It then keeps
        /// the top three groups and passes each group's OSes through GetSelfOs, so duplicate OSes
        /// and names inside a group are merged as well.
        /// </summary>
        private static SelfOsGroup[] GetSelfOsGroups(List<SelfOsGroup> result)
        {
            Dictionary<Guid, SelfOsGroup> validate = new Dictionary<Guid,SelfOsGroup>();
            foreach (var element in result)
            {
                if (validate.ContainsKey(element.Id))
                {
                    validate[element.Id].Propability += element.Propability;
                    if (validate[element.Id].Os != null && validate[element.Id].Os.Length > 0)
                    {
                        var list = validate[element.Id].Os.ToList();
                        // This joins the duplicate group's OSes onto the kept group; the merge by
                        // Id happens only afterwards in GetSelfOs.
                        list.AddRange(element.Os);
                        validate[element.Id].Os = list.ToArray();
                    }
                    else
                    {
                        validate[element.Id].Os = element.Os;
                    }
                }
                else validate.Add(element.Id, element);
            }
            var os = validate.Values.OrderByDescending(y => y.Propability).Take(3).ToArray();
            foreach (var element in os)
            {
                if (element.Os != null && element.Os.Length > 0)
                {
                    element.Os=GetSelfOs(element.Os.ToList());
                }
            }
            return os;
        }
    }
}
