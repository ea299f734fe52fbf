/*
 * Holds brand and merchant lists, plus the two ID and Name pair types used in them.
 */
using System.Collections.Generic;

namespace Brateza.Melmelio.Model
{
    public class ProductBrandData
    {
        public List<BrandInfo> BrandInfos { get; set; }
        public List<MerchantInfo> MerchantInfos { get; set; }
        /// <summary>
        /// Both lists start empty, so they are null only if a caller assigns null.
        /// </summary>
        public ProductBrandData()
        {
            MerchantInfos=new List<MerchantInfo>();
            BrandInfos=new List<BrandInfo>();
        }
        
    }

    public class MerchantInfo{
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class BrandInfo {
        public string ID { get; set; }
        public string Name { get; set; }
    }
   
   
   
}
