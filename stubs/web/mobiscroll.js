// Stand-in for mobiscroll 2's select scroller ($.fn.scroller, preset 'select'), which no registry
// serves: it shows the hidden select's options where the select is, as a list of rows, and a tap on
// a row chooses it and calls onChange(text, inst) with inst.values[0] as the select preset gives a
// value ('_' before the option's value).
(function ($) {
    $.fn.scroller = function (settings) {
        return this.each(function () {
            var select = $(this);
            var wheel = $('<div class="dwi ' + (settings.theme || '') + '"><div class="dww"><ul></ul></div></div>').insertAfter(select);
            wheel.find('.dww').css({ width: settings.width, maxHeight: settings.height * (settings.rows || 5), overflowY: 'auto' });
            select.children('option').each(function () {
                var option = $(this);
                $('<li class="dw-v"></li>').text(option.text()).css({ height: settings.height, lineHeight: settings.height + 'px' })
                    .toggleClass('dw-sel', option.prop('selected')).appendTo(wheel.find('ul'))
                    .click(function () {
                        select.val(option.val());
                        wheel.find('li').removeClass('dw-sel');
                        $(this).addClass('dw-sel');
                        if (settings.onChange) settings.onChange(option.text(), { values: ['_' + option.val()] });
                    });
            });
        });
    };
})(jQuery);
