/*
 * Turns a nullable integer into a BackgroundImageLayout, logging and falling back to Stretch when
 * there is no value.
 */
using System;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    internal class ImageLayoutConverter
    {
        static readonly ILogger logger = AppLogger.CreateLogger<ImageLayoutConverter>();

        /// <summary>
        /// 根据描述背景图片不同的布局类型的枚举参数返回BackgroundImageLayout类型的背景图片的布局样式。
        /// </summary>
        /// <param name="layout">描述背景图片不同的布局类型的枚举。</param>
        /// <returns></returns>
        public static BackgroundImageLayout ParseLayout(System.Int32? layout)
        {
            // A null layout throws on .Value, gets logged and returns Stretch. Any integer casts
            // without error, even one with no named member; for example, 99 comes back as
            // (BackgroundImageLayout)99.
            var element = BackgroundImageLayout.Stretch;
            try
            {
                element = (BackgroundImageLayout)layout.Value;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "BackgroundImageLayout field wrong");
            }
            return element;
        }

    }
}
