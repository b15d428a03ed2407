/*
 * Shared static Instance hands out extended API services by requested type.
 */
namespace RSCloudClientInterop
{
    public interface ExtendedRevitApiAccessor
    {
        public static ExtendedRevitApiAccessor Instance;

        ServiceType GetExtendedApiService<ServiceType>();
    }
}
