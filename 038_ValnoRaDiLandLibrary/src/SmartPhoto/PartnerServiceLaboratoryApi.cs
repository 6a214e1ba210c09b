namespace ValnoRa.DiLand.Library.SmartPhoto {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentMethod", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract" +
        "")]
    public enum PaymentMethod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UNDEFINED = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FREE = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OFFLINE = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ONLINE = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ONLINEPAYEX = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ADYEN = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAYMENTINSTORE = 10,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract.Prod" +
        "uctXml", Name="FillType")]
    public enum FillType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoFill = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutoFill = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SmartFill = 3,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="NotificationMethod", Namespace="http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract" +
        "")]
    public enum NotificationMethod : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Email = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Phone = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://api.smartphoto.com", ConfigurationName="SmartPhoto.IOrderService")]
    public interface IOrderService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetPricelist", ReplyAction="http://api.smartphoto.com/IOrderService/GetPricelistResponse")]
        ProductPrice[] GetPricelist(System.Guid pointOfSaleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetTotalPriceWithoutDiscount", ReplyAction="http://api.smartphoto.com/IOrderService/GetTotalPriceWithoutDiscountResponse")]
        Price GetTotalPriceWithoutDiscount(System.Guid pointOfSaleId, string productCode, int quantity, int variableAmount);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetPrice", ReplyAction="http://api.smartphoto.com/IOrderService/GetPriceResponse")]
        PriceDetails GetPrice(System.Guid pointOfSaleId, string language, string pvc, int quantity, int variableAmount, string[] options, string promoCode, PriceItemOption[] bulkOptions, int forceQuantityBreak);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetPriceString", ReplyAction="http://api.smartphoto.com/IOrderService/GetPriceStringResponse")]
        string GetPriceString(System.Guid pointOfSaleId, string language, decimal price);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetPriceStrings", ReplyAction="http://api.smartphoto.com/IOrderService/GetPriceStringsResponse")]
        string[] GetPriceStrings(System.Guid pointOfSaleId, string language, decimal[] prices);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetBulkPrice", ReplyAction="http://api.smartphoto.com/IOrderService/GetBulkPriceResponse")]
        PriceDetails GetBulkPrice(System.Guid pointOfSaleId, string language, SimpleCartItem[] items, string promoCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/PriceCalculation", ReplyAction="http://api.smartphoto.com/IOrderService/PriceCalculationResponse")]
        ShoppingCartCalculationResult PriceCalculation(System.Guid pointOfSaleId, ShoppingCart basket);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/ValidatePromotionCode", ReplyAction="http://api.smartphoto.com/IOrderService/ValidatePromotionCodeResponse")]
        PromotionCodeValidationResult ValidatePromotionCode(System.Guid pointOfSaleId, string promotionCode, System.Guid accountId, string language);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/UpdateShoppingCart", ReplyAction="http://api.smartphoto.com/IOrderService/UpdateShoppingCartResponse")]
        UpdateShoppingCartResult UpdateShoppingCart(System.Guid pointOfSaleId, System.Guid cartItemId, ProductDefinition definition, OrderQuantity[] quantities, PhotoReference[] photos, string[] options, bool updateProject, string flow, System.Guid cartId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/UpdateShoppingCartUpsell", ReplyAction="http://api.smartphoto.com/IOrderService/UpdateShoppingCartUpsellResponse")]
        UpdateShoppingCartResult UpdateShoppingCartUpsell(System.Guid pointOfSaleId, System.Guid accountId, System.Guid definitionId, System.Guid cartItemId, string pvc, int quantity, string[] options, bool updateProject, string flow, System.Guid cartId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/UpdateShoppingCartNoEditor", ReplyAction="http://api.smartphoto.com/IOrderService/UpdateShoppingCartNoEditorResponse")]
        UpdateShoppingCartResult UpdateShoppingCartNoEditor(System.Guid pointOfSaleId, System.Guid accountId, OrderQuantity[] quantities);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetOrderItemImages", ReplyAction="http://api.smartphoto.com/IOrderService/GetOrderItemImagesResponse")]
        OrderItemImage[] GetOrderItemImages(System.Guid pointOfSaleId, System.Guid orderId, System.Guid orderItemId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/BulkEditorGetCartItems", ReplyAction="http://api.smartphoto.com/IOrderService/BulkEditorGetCartItemsResponse")]
        CartItem[] BulkEditorGetCartItems(System.Guid pointOfSaleId, System.Guid accountId, System.Guid cartId, string pvc, string defId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/BulkEditorUpdateShoppingBasket", ReplyAction="http://api.smartphoto.com/IOrderService/BulkEditorUpdateShoppingBasketResponse")]
        string BulkEditorUpdateShoppingBasket(System.Guid pointOfSaleId, System.Guid accountId, System.Guid cartId, string pvc, CartItem[] items, bool fromcart);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/UpdateDeliveryChoices", ReplyAction="http://api.smartphoto.com/IOrderService/UpdateDeliveryChoicesResponse")]
        string UpdateDeliveryChoices(System.Guid pointOfSaleId, System.Guid accountId, System.Guid cartId, string selectedMethodGroup, DeliveryChoicesItemGroupResult[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/UpdateCartItemQuantity", ReplyAction="http://api.smartphoto.com/IOrderService/UpdateCartItemQuantityResponse")]
        UpdateCartItemQuantityResult UpdateCartItemQuantity(System.Guid accountId, System.Guid pointOfSaleId, System.Guid cartItemId, System.Guid cartId, int quantity, System.Guid photoRefId, string sourcePvc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetPendingPaymentStatus", ReplyAction="http://api.smartphoto.com/IOrderService/GetPendingPaymentStatusResponse")]
        GetPendingPaymentStatusResponse GetPendingPaymentStatus(GetPendingPaymentStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetUpsellVariantPrice", ReplyAction="http://api.smartphoto.com/IOrderService/GetUpsellVariantPriceResponse")]
        Price GetUpsellVariantPrice(System.Guid pointOfSaleId, string language, string pvc, string upsellProductCode, int quantity, int showPrice, string[] baseProductOptions, string[] toUpsellOptions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetDeliveryPriceInfo", ReplyAction="http://api.smartphoto.com/IOrderService/GetDeliveryPriceInfoResponse")]
        DeliveryMethodInfosResult GetDeliveryPriceInfo(System.Guid pointOfSaleId, string language, string pvc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/GetDeliveryInfo", ReplyAction="http://api.smartphoto.com/IOrderService/GetDeliveryInfoResponse")]
        DeliveryInfosResult GetDeliveryInfo(System.Guid pointOfSaleId, string language, string[] pvcs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.smartphoto.com/IOrderService/TravelingPromoCodeStartUp", ReplyAction="http://api.smartphoto.com/IOrderService/TravelingPromoCodeStartUpResponse")]
        string TravelingPromoCodeStartUp(System.Guid pointOfSaleId, string language, System.Guid persId, string promotionCode);
    }
}
