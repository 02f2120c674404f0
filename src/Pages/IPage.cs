/*
 * Contract for pages that request page changes and dimming; PAGE_ID numbers the pages from 0 in
 * order.
 */
using System;

namespace RentaZo.Pages
{
    public interface IPage
    {
        event MainWindow.ChangePage OnChangePage;

        void requestDimming(Boolean isDimming);
    }

    public enum PAGE_ID
    {
        SELECT_LANGUAGE = 0,
        SELECT_DEVICE,
        SELECT_FIRMWARE,
        SELECT_MEDIA,
        DOWNLOAD,
        COMPLETE
    }
}
