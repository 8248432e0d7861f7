using System;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 认证照片, 保存为 /Content/IdenPhoto/{手机号}{后缀名} (后缀名小写, 带点): a HeadImageTool on its
    /// own folder, which replaces the phone number's earlier photo of any extension.
    /// </summary>
    public class IdenPhotoTool : HeadImageTool
    {
        public static IdenPhotoTool Create()
        {
            return new IdenPhotoTool("/Content/IdenPhoto");
        }

        public IdenPhotoTool(String Path)
            : base(Path)
        {
        }
    }
}
